/*
 * Builds stored submissions whose XML has the shape of submitted form items, storing an item with
 * each label so the labels can be matched, and checks the text and HTML renderings, value lookups,
 * XML parsing and the two comparers. The constructor gives each test a request context and the
 * en-US culture, so links and dates come out the same on every run. xUnit builds a new instance
 * for each test, so each test gets a module of its own from the field initializer. Module settings
 * are written through the host's ModuleController and change what ToHtml shows and what the value
 * properties find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using belverex.DNN.Modules.Form.Business;
using DotNetNuke.Entities.Modules;
using Xunit;

namespace belverex.DNN.Modules.Form.Tests
{
    public class FormSubmissionInfoTests
    {
        /// <summary>
        /// Dates sit in the submission XML as DateTime.ToBinary text, here of 4 March 2001.
        /// </summary>
        private static readonly long Birthday = new DateTime(2001, 3, 4).ToBinary();
        private readonly int moduleId = Db.NewModule();
        /// <summary>
        /// Maps each label to its stored item id, so settings can refer to an item as "[FORMITEM]"
        /// + id.
        /// </summary>
        private readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public FormSubmissionInfoTests()
        {
            // Without HttpContext.Current the upload link is left out of ToText, as the last part
            // of the first test shows.
            Request.Enter();
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }

        /// <summary>Stores an item with its label, as the form's items are, and returns its submitted XML.</summary>
        private string Item(FormItemType type, string label, string selected, string other = null, string extra = "")
        {
            // The second flag is set only when an other value is given.
            ids[label] = new FormItemController().Add(0, moduleId, type, null, null, false, other != null, null, null, LinkTarget.None, null,
                new Dictionary<string, string> { { "FormItemLabel.en-US", label } });
            // Nothing is escaped here, so callers pass values already XML-escaped, as "Ann &amp;
            // Bob".
            return "<formItem><formItemType>" + (int)type + "</formItemType><formItemSelectedValue>" + selected + "</formItemSelectedValue><formItemLabel>" + label +
                "</formItemLabel>" + (other == null ? "" : "<formItemOther>true</formItemOther><formItemOtherValue>" + other + "</formItemOtherValue>") + extra + "</formItem>";
        }

        private FormSubmissionInfo Submission(params string[] items)
        {
            var controller = new FormSubmissionController();
            // The fixed IP address is what ToText writes when asked to include it.
            int id = controller.Add(moduleId, new DateTime(2026, 1, 2), "<formSubmission>" + string.Concat(items) + "</formSubmission>", true, "10.1.2.3", "en-US");
            return controller.Get(id);
        }

        private void Setting(string name, string value)
        {
            // ToHtml on a submission loaded before this call still follows the new setting.
            new ModuleController().UpdateModuleSetting(moduleId, name, value);
        }

        [Fact]
        public void ToTextWritesEachTypeWithItsLabel()
        {
            var submission = Submission(
                Item(FormItemType.TextBox, "Name", "Ann &amp; Bob"),
                Item(FormItemType.TextArea, "Note", ""),
                Item(FormItemType.MultipleSelect, "Colours", "red;OTHER_FOR_CONTROL_3", "teal"),
                Item(FormItemType.Checkbox, "Agree", "true"),
                Item(FormItemType.SendCopy, "Copy", "false"),
                Item(FormItemType.Date, "Born", Birthday.ToString()),
                Item(FormItemType.FileUpload, "CV", "x1.pdf", extra: "<formItemOriginalFileName>cv.pdf</formItemOriginalFileName>"),
                Item(FormItemType.RadioButtonList, "Size", "OTHER_FOR_CONTROL_7", "huge"),
                Item(FormItemType.Hidden, "Source", "ad"),
                Item(FormItemType.Hidden, "Ref", ""));

            string full = submission.ToText(true, true);
            // Each label is followed by dashes as long as the label and its colon ("Colours:"
            // gives 8); an empty value writes "-" without the blank line; the
            // "OTHER_FOR_CONTROL_n" entry of a multiple select becomes the other value and adds an
            // "Other:" line, while on a radio list it is only replaced; checkboxes write Yes or
            // No; the date is written in en-US order.
            Assert.Equal(
                "Name:\r\n-----\r\nAnn & Bob\r\n\r\n" +
                "Note:\r\n-----\r\n-\r\n" +
                "Colours:\r\n--------\r\n- red\r\n- teal\r\nOther: teal\r\n\r\n" +
                "Agree:\r\n------\r\nYes\r\n\r\n" +
                "Copy:\r\n-----\r\nNo\r\n\r\n" +
                "Born:\r\n-----\r\n3/4/2001\r\n\r\n" +
                "CV:\r\n---\r\nhttp://127.0.0.1/Portals/0/belverex/dorlaBex/ReceivedFiles/" + moduleId + "/x1.pdf (cv.pdf)\r\n\r\n" +
                "Size:\r\n-----\r\nhuge\r\n\r\n" +
                "Source:\r\n-------\r\nad\r\n\r\n" +
                "Ref:\r\n----\r\n-\r\n" +
                "IP address: 10.1.2.3\r\n", full);

            // Hidden items that are not shown, and the IP address, write nothing at all.
            Assert.Equal(full.Substring(0, full.IndexOf("Source:")), submission.ToText());

            // Outside a request, as from a mail task, only the link to the upload is left out.
            System.Web.HttpContext.Current = null;
            // The CV label and its dashes stay, so the removed link leaves
            // "CV:\r\n---\r\n\r\n\r\n"; cutting at "Source:" works because the hidden items come
            // last.
            Assert.Equal(full.Substring(0, full.IndexOf("Source:")).Replace("http://127.0.0.1/Portals/0/belverex/dorlaBex/ReceivedFiles/" + moduleId + "/x1.pdf (cv.pdf)", ""),
                submission.ToText());
        }

        [Fact]
        public void ToHtmlFollowsTheModuleSettings()
        {
            var submission = Submission(
                Item(FormItemType.DropDownList, "City", "Rome"),
                Item(FormItemType.TextBox, "Title", "Hello"),
                Item(FormItemType.EMailAddress, "Mail", "a@b.org"),
                Item(FormItemType.WebSite, "Site", "http://x.org", extra: "<formItemLinkTarget>2</formItemLinkTarget>"),
                Item(FormItemType.SendTo, "To", "Sales [sales@x.org]"),
                Item(FormItemType.Hidden, "Source", "ad"),
                Item(FormItemType.WebSite, "Other site", "javascript:void(0)"));
            // The setting names an item by "[FORMITEM]" and its id.
            Setting("GroupOutputBy", "[FORMITEM]" + ids["City"]);
            Setting("RenderAsHeadline", "[FORMITEM]" + ids["Title"]);

            // With no arguments and no settings, no labels or recipient are shown; the email
            // address becomes a mailto link and link target 2 gives target="_blank".
            string html = submission.ToHtml();
            Assert.EndsWith("</td></tr></table>", html);
            // Grouped and headline items are shown apart from the table; the recipient only on request.
            Assert.StartsWith("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\" border=\"0\">" +
                "<tr><td class=\"Normal\" valign=\"top\"><a href=\"mailto:a@b.org\">a@b.org</a></td></tr>" +
                "<tr><td class=\"Normal\" valign=\"top\"><a href=\"http://x.org\" target=\"_blank\">http://x.org</a></td></tr>", html);
            // "ad<" is checked rather than "ad" because "cellpadding" in the table tag already
            // contains "ad".
            foreach (string hidden in new[] { "Rome", "Hello", "ad<", "Sales", "SubHead" })
                Assert.DoesNotContain(hidden, html);
            // Only a web address becomes a link; another scheme is written as text.
            Assert.Contains("<td class=\"Normal\" valign=\"top\">javascript:void(0)</td>", html);

            Setting("ShowLabels", "True");
            Setting("ShowRecipient", "True");
            // A fresh copy is loaded after the two settings are changed.
            html = new FormSubmissionController().Get(submission.FormSubmissionID).ToHtml();
            Assert.Contains("<td class=\"SubHead\" valign=\"top\">Mail:</td>", html);
            Assert.Contains("<a href=\"mailto:sales@x.org\">Sales</a>", html);

            // These arguments show the grouped, headline and hidden items and add the IP address
            // row.
            html = submission.ToHtml(true, true, false, true, true);
            Assert.Contains(">Rome</td>", html);
            Assert.Contains(">Hello</td>", html);
            Assert.Contains(">ad</td>", html);
            Assert.Contains("IP address:</td><td>10.1.2.3</td>", html);
            // Dropping the last argument leaves out only the IP address row, so the two outputs
            // differ by just that row.
            Assert.Equal(html.Replace("IP address:</td><td>10.1.2.3</td></tr>", "").Replace("<tr><td class=\"SubHead\" valign=\"top\">", ""), submission.ToHtml(true, true, false, true));
        }

        [Fact]
        public void ValuesAreFoundByTheLabelsOfTheSetItems()
        {
            var submission = Submission(
                Item(FormItemType.DropDownList, "City", "Rome"),
                Item(FormItemType.TextBox, "Title", "Hello"),
                Item(FormItemType.EMailAddress, "Mail", "a@b.org"),
                Item(FormItemType.SendTo, "To", "Sales [sales@x.org]"));
            // Without settings these values are empty strings, not null.
            Assert.Equal("", submission.GroupItemValue);
            Assert.Equal("", submission.HeadlineValue);
            Assert.Equal("", submission.ItemToAddValue);

            Setting("GroupOutputBy", "[FORMITEM]" + ids["City"]);
            Setting("RenderAsHeadline", "[FORMITEM]" + ids["Title"]);
            Setting("AddToDropDownList", "[FORMITEM]" + ids["Mail"]);
            submission = new FormSubmissionController().Get(submission.FormSubmissionID);
            Assert.Equal("Rome", submission.GroupItemValue);
            Assert.Equal("Hello", submission.HeadlineValue);
            Assert.Equal("a@b.org", submission.ItemToAddValue);
            // The recipient value is the send-to item's raw selected value and needs no setting.
            Assert.Equal("Sales [sales@x.org]", submission.RecipientAddressValue);
            Assert.Equal("Hello", submission.GetValue("Title"));
            // A label that no item has gives "".
            Assert.Equal("", submission.GetValue("Nothing"));
        }

        [Fact]
        public void TheSubmittedXmlIsReadBackAsItems()
        {
            var submission = Submission(
                "<formItem><formItemType>9</formItemType><formItemSelectedValue>http://x.org</formItemSelectedValue><formItemLabel>Site</formItemLabel>" +
                "<formItemSortValue>2</formItemSortValue><formItemRequired>true</formItemRequired><formItemWidth>40</formItemWidth><formItemHeight />" +
                "<formItemLinkTarget>5</formItemLinkTarget><formItemRepeatColumns>x</formItemRepeatColumns><formItemHelpText>Your site</formItemHelpText></formItem>",
                "<formItem><formItemType>1</formItemType><formItemLabel>Name</formItemLabel><formItemSortValue>1</formItemSortValue><formItemLinkTarget /></formItem>");

            var items = submission.GetSubmissionFromXml();
            // Type 9 reads as WebSite; the items keep their order in the XML.
            Assert.Equal(new[] { FormItemType.WebSite, FormItemType.TextBox }, items.Select(i => i.FormItemType).ToArray());
            Assert.Equal(2, items[0].SortValue);
            Assert.True(items[0].FormItemRequired);
            Assert.Equal(40, items[0].Width);
            // An empty formItemHeight gives null, as the text "x" does for the repeat columns.
            Assert.Null(items[0].Height);
            Assert.Null(items[0].FormItemRepeatColumns);
            // Link target 5 reads as Top, and an empty element as None.
            Assert.Equal(LinkTarget.Top, items[0].FormItemLinkTarget);
            Assert.Equal(LinkTarget.None, items[1].FormItemLinkTarget);
            Assert.Equal("Your site", items[0].FormItemHelpText);
            // The basic form is ordered by sort value, so Name (1) comes before Site (2) though
            // stored second, and types are written by name.
            Assert.Equal("<Form><FormItem><FormItemType>TextBox</FormItemType><SortValue>1</SortValue><FormItemLabel>Name</FormItemLabel></FormItem>" +
                "<FormItem><FormItemType>WebSite</FormItemType><SortValue>2</SortValue><FormItemLabel>Site</FormItemLabel></FormItem></Form>", submission.GetBasicForm());
        }

        [Fact]
        public void SubmissionsSortByALabelsValueNewestFirstOnTies()
        {
            // Each made submission holds only a Name value and a date in January.
            FormSubmissionInfo Make(string name, int day) => new FormSubmissionInfo
            {
                FormSubmissionDate = new DateTime(2026, 1, day),
                FormSubmission = "<formSubmission><formItem><formItemSelectedValue>" + name + "</formItemSelectedValue><formItemLabel>Name</formItemLabel></formItem></formSubmission>"
            };
            var list = new List<FormSubmissionInfo> { Make("b", 1), Make("a", 2), Make("b", 3) };
            list.Sort(new SubmissionComparer("Name"));
            // "a" sorts first; the two "b" entries tie and the newer one (day 3) goes before day
            // 1, giving days 2, 3, 1.
            Assert.Equal(new[] { 2, 3, 1 }, list.Select(s => s.FormSubmissionDate.Day));

            var items = new List<FormItemInfo> { new FormItemInfo { SortValue = 2 }, new FormItemInfo(), new FormItemInfo { SortValue = 1 } };
            items.Sort(new FormItemComparer().Compare);
            // An item without a sort value sorts before the numbered ones, which follow in
            // ascending order.
            Assert.Equal(new int?[] { null, 1, 2 }, items.Select(i => i.SortValue));
        }
    }
}
