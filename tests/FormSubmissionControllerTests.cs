/*
 * Takes one module's submissions through both Add overloads, a read by id, three filtered lists,
 * both Change overloads and the drops, checking each step against the database.
 */
using System;
using System.Linq;
using belverex.DNN.Modules.Form.Business;
using Xunit;

namespace belverex.DNN.Modules.Form.Tests
{
    public class FormSubmissionControllerTests
    {
        private readonly FormSubmissionController controller = new FormSubmissionController();

        [Fact]
        public void SubmissionsAreStoredReadChangedAndDropped()
        {
            int moduleId = Db.NewModule();
            var day = new DateTime(2026, 3, 1, 12, 0, 0);
            // The arguments are read back below as date, submission XML, approved flag, IP address
            // and locale.
            int old = controller.Add(moduleId, day.AddDays(-10), "<formSubmission/>", true, "10.0.0.1", "en-US");
            int recent = controller.Add(new FormSubmissionInfo { ModuleID = moduleId, FormSubmissionDate = day, FormSubmission = "<a/>", FormSubmissionApproved = false, FormSubmissionLocale = "de-DE" });
            int approved = controller.Add(moduleId, day.AddDays(1), "<b/>", true, null, "en-US");

            FormSubmissionInfo got = controller.Get(old);
            Assert.Equal(moduleId, got.ModuleID);
            // Add takes no portal, so this 0 comes from the module row, which Db.NewModule puts in
            // portal 0.
            Assert.Equal(0, got.PortalID);
            Assert.Equal(day.AddDays(-10), got.FormSubmissionDate);
            Assert.Equal("<formSubmission/>", got.FormSubmission);
            Assert.True(got.FormSubmissionApproved);
            Assert.Equal("10.0.0.1", got.FormSubmissionIPAddress);
            Assert.Equal("en-US", got.FormSubmissionLocale);

            // GetAll lists the submissions in the order they were added, which here is also date
            // order.
            Assert.Equal(new[] { old, recent, approved }, controller.GetAll(moduleId).Select(s => s.FormSubmissionID));
            // The date bound is inclusive: old is ten days before it, recent falls exactly on it
            // and approved a day after.
            Assert.Equal(new[] { recent, approved }, controller.Get(moduleId, day).Select(s => s.FormSubmissionID));
            // GetPublic also leaves out unapproved submissions, so recent drops out.
            Assert.Equal(new[] { approved }, controller.GetPublic(moduleId, day).Select(s => s.FormSubmissionID));

            // Approving recent through the field-by-field Change puts it on the public list.
            controller.Change(moduleId, recent, day, "<c/>", true, "::1", "en-US");
            Assert.Equal(new[] { recent, approved }, controller.GetPublic(moduleId, day).Select(s => s.FormSubmissionID));
            got.FormSubmission = "<d/>";
            // The changed copy read earlier is written back whole.
            controller.Change(got);
            Assert.Equal("<d/>", controller.Get(old).FormSubmission);

            controller.Drop(old);
            Assert.Null(controller.Get(old));
            Assert.Equal(2, controller.GetAll(moduleId).Count);
            controller.DropAll(moduleId);
            Assert.Empty(controller.GetAll(moduleId));
        }
    }
}
