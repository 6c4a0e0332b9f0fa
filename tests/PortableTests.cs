/*
 * Exercises the form module's export, import and upgrade paths through FormSubmissionController
 * against real database rows and real files under a portal folder below the test run's base
 * directory. Each test builds state with the item, module and BabelFish controllers. It then calls
 * ExportModule, ImportModule or UpgradeModule and checks the resulting items, settings, translated
 * strings, submissions and files on disk. ExportedModule is the shared setup for the export-based
 * tests. The constructor runs before every test, so each test starts inside a request with the
 * en-US culture on its thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using belverex.DNN.Modules.BabelFish.Business;
using belverex.DNN.Modules.Form.Business;
using DotNetNuke.Entities.Modules;
using Xunit;

namespace belverex.DNN.Modules.Form.Tests
{
    /// <summary>DNN's export, import and upgrade calls, made inside a request as the host makes them.</summary>
    public class PortableTests
    {
        /// <summary>
        /// All received files and theme files are resolved under this folder, so the tests read and
        /// write real files there.
        /// </summary>
        private static readonly string Home = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Portals", "0");
        /// <summary>
        /// xUnit creates a new instance for each test, so these controllers are not shared between
        /// tests.
        /// </summary>
        private readonly FormSubmissionController controller = new FormSubmissionController();
        private readonly FormItemController items = new FormItemController();
        private readonly ModuleController modules = new ModuleController();

        public PortableTests()
        {
            // The request is entered before any controller call. The culture is fixed so that the
            // legacy date in the import test reads as month/day.
            Request.Enter();
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }

        private static string Received(int moduleId, string file)
        {
            // For example, Received(7, "cv.txt") gives
            // Home/belverex/dorlaBex/ReceivedFiles/7/cv.txt, so each module's uploads sit in a
            // folder named after its id.
            return Path.Combine(Home, "belverex", "dorlaBex", "ReceivedFiles", moduleId.ToString(), file);
        }

        private int Item(int moduleId, FormItemType type, string en, string de)
        {
            // Labels are passed as "FormItemLabel.<culture>" keys, one per language. The returned
            // new item id is what settings refer to as "[FORMITEM]" plus the id.
            return items.Add(0, moduleId, type, null, null, false, false, null, null, LinkTarget.None, null,
                new Dictionary<string, string> { { "FormItemLabel.en-US", en }, { "FormItemLabel.de-DE", de } });
        }

        /// <summary>A submission with an upload item CV0, CV1, ... for each file name.</summary>
        private static string Upload(params string[] files)
        {
            // Upload("cv.txt", "photo.txt") yields two formItem elements of type 12 labelled CV0
            // and CV1, while Upload() yields an empty formSubmission. The file names are
            // concatenated into the XML as given.
            return "<formSubmission>" + string.Concat(files.Select((file, i) => "<formItem><formItemType>12</formItemType><formItemSelectedValue>" + file +
                "</formItemSelectedValue><formItemLabel>CV" + i + "</formItemLabel></formItem>")) + "</formSubmission>";
        }

        /// <summary>
        /// Exports a module with two items in two languages, its settings (Name the sender), a portal theme, a submission
        /// with two files and one without.
        /// </summary>
        private (int Source, string Export) ExportedModule(string file)
        {
            int source = Db.NewModule();
            int city = Item(source, FormItemType.DropDownList, "City", "Stadt");
            int name = Item(source, FormItemType.TextBox, "Name", "Name");
            // Settings that point at items hold "[FORMITEM]" plus the source item's id. The import
            // test expects these to be rewritten to the target's new item ids.
            modules.UpdateModuleSetting(source, "GroupOutputBy", "[FORMITEM]" + city);
            modules.UpdateModuleSetting(source, "RenderAsHeadline", "[FORMITEM]" + name);
            modules.UpdateModuleSetting(source, "AddToDropDownList", "[FORMITEM]" + name);
            modules.UpdateModuleSetting(source, "SenderAddress", "[FORMITEM]" + name);
            // The ampersands check that raw setting text survives the XML round trip unchanged.
            modules.UpdateModuleSetting(source, "RedirectUrl", "http://example.org/thanks?a=1&b=2");
            modules.UpdateModuleSetting(source, "ShowLabels", "True");
            modules.UpdateModuleSetting(source, "Theme", Theme(source));
            // The Subject is stored as a German string keyed by "belverex.Form.Settings." plus the
            // module id, so an import has to re-key it to the target module.
            new BabelFishController().Add(0, "de-DE", "belverex.Form.Settings." + source, "Subject", "Neu");
            Directory.CreateDirectory(Path.GetDirectoryName(ThemeFile(source)));
            File.WriteAllText(ThemeFile(source), ".plain { color: red }");
            // The first submission names two files and the second names none. The export should
            // therefore carry exactly two File entries, both belonging to the first submission.
            controller.Add(source, new DateTime(2026, 5, 6, 7, 8, 9), Upload(file, "photo.txt"), true, "10.0.0.1", "de-DE");
            controller.Add(source, new DateTime(2026, 5, 7), Upload(), true, "10.0.0.1", "de-DE");
            // The upload files are written into the source module's received folder, which is
            // where the export reads them from.
            Directory.CreateDirectory(Path.GetDirectoryName(Received(source, file)));
            File.WriteAllText(Received(source, file), "my cv");
            File.WriteAllText(Received(source, "photo.txt"), "my photo");

            string export = controller.ExportModule(source);
            // The theme file is removed once the export exists. Finding it again after an import
            // shows that the import wrote it back from the export.
            File.Delete(ThemeFile(source));
            return (source, export);
        }

        private static string Theme(int moduleId)
        {
            // The theme name includes the module id so that tests sharing Home don't overwrite
            // each other's theme files.
            return "Plain" + moduleId;
        }

        private static string ThemeFile(int moduleId)
        {
            return Path.Combine(Home, "belverex", "dorlaBex", "Themes", Theme(moduleId), Theme(moduleId) + ".css");
        }

        [Fact]
        public void ExportedModuleImportsIntoAnotherWithItsItemsSettingsSubmissionsAndFiles()
        {
            var (source, export) = ExportedModule("cv.txt");
            int target = Db.NewModule();
            controller.ImportModule(target, export, "02.03.00", -1);

            List<FormItemInfo> imported = items.GetAll(target);
            Assert.Equal(new[] { "City", "Name" }, imported.Select(i => i.FormItemLabel).ToArray());
            Assert.Equal(new[] { FormItemType.DropDownList, FormItemType.TextBox }, imported.Select(i => i.FormItemType).ToArray());
            // Reading the same item under de-DE returns the German label, showing that both
            // languages came across.
            Assert.Equal("Stadt", Culture.In("de-DE", () => items.Get(imported[0].FormItemID)).FormItemLabel);

            var settings = modules.GetModule(target, -1, true).ModuleSettings;
            Assert.Equal("[FORMITEM]" + imported[0].FormItemID, settings["GroupOutputBy"]);
            Assert.Equal("[FORMITEM]" + imported[1].FormItemID, settings["RenderAsHeadline"]);
            Assert.Equal("[FORMITEM]" + imported[1].FormItemID, settings["AddToDropDownList"]);
            Assert.Equal("[FORMITEM]" + imported[1].FormItemID, settings["SenderAddress"]);
            Assert.Equal("http://example.org/thanks?a=1&b=2", settings["RedirectUrl"]);
            Assert.Equal("True", settings["ShowLabels"]);
            // The theme keeps the source's name, and its CSS is restored at the source's theme
            // path.
            Assert.Equal(Theme(source), settings["Theme"]);
            Assert.Equal(".plain { color: red }", File.ReadAllText(ThemeFile(source)));
            // The translated Subject is looked up under the target's id, confirming it was
            // re-keyed.
            Assert.Equal("Neu", new BabelFishController().GetString(0, "de-DE", "belverex.Form.Settings." + target, "Subject").StringText);

            // Each submission carries exactly its own files.
            Assert.Equal(2, export.Split(new[] { "<File>" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(2, controller.GetAll(target).Count);
            // Only the first submission has an upload item, and this filter relies on GetValue
            // returning an empty string for the submission without one.
            FormSubmissionInfo submission = controller.GetAll(target).Single(s => s.GetValue("CV0") != "");
            Assert.Equal(new DateTime(2026, 5, 6, 7, 8, 9), submission.FormSubmissionDate);
            Assert.Equal("de-DE", submission.FormSubmissionLocale);
            Assert.Equal("cv.txt", submission.GetValue("CV0"));
            Assert.Equal("my cv", File.ReadAllText(Received(target, "cv.txt")));
            Assert.Equal("my photo", File.ReadAllText(Received(target, "photo.txt")));

            // A literal sender, markup and all, comes back as it was, and the empty link target
            // written for None leaves the items' targets unset.
            modules.UpdateModuleSetting(source, "SenderAddress", "Forms <forms@example.org>");
            // The source's sender setting was changed after the first export, so this fresh export
            // carries the literal address instead of an item reference.
            int literal = Db.NewModule();
            controller.ImportModule(literal, controller.ExportModule(source).Replace("<FormItemLinkTarget>0</FormItemLinkTarget>", "<FormItemLinkTarget />"), "02.03.00", -1);
            Assert.Equal("Forms <forms@example.org>", modules.GetModule(literal, -1, true).ModuleSettings["SenderAddress"]);
            Assert.Equal(2, items.GetAll(literal).Count);
        }

        [Fact]
        public void LegacyExportImportsWithLabelsInTheDefaultLanguage()
        {
            int target = Db.NewModule();
            controller.ImportModule(target,
                "<dorlaBex><dorlaBexSettings><GroupOutputBy>Colour</GroupOutputBy><SenderAddress>[FORMITEM]Colour</SenderAddress><Subject>Hi</Subject></dorlaBexSettings>" +
                "<dorlaBexItems><dorlaBexItem><FormItemType>3</FormItemType><FormItemRepeatColumns /><FormItemLabel>Colour</FormItemLabel>" +
                "<FormItemValue>red;blue</FormItemValue><FormItemSelectedValue>red</FormItemSelectedValue><SortValue>1</SortValue><Required>true</Required>" +
                "<Width>20</Width><Height /></dorlaBexItem></dorlaBexItems>" +
                "<dorlaBexSubmissions><dorlaBexSubmission><formSubmission><formItem><formItemSelectedValue>blue</formItemSelectedValue>" +
                "<formItemLabel>Colour</formItemLabel></formItem></formSubmission><FormSubmissionDate>3/4/2005 10:00:00 AM</FormSubmissionDate>" +
                "<FormSubmissionApproved>true</FormSubmissionApproved><FormSubmissionIPAddress>1.1.1.1</FormSubmissionIPAddress></dorlaBexSubmission>" +
                "</dorlaBexSubmissions></dorlaBex>", "01.00.00", -1);

            // The legacy labels carry no language, so they are read back under en-US.
            FormItemInfo item = Culture.In("en-US", () => items.GetAll(target)).Single();
            Assert.Equal("Colour", item.FormItemLabel);
            Assert.Equal("red;blue", item.FormItemValue);
            Assert.True(item.FormItemRequired);
            Assert.Equal(20, item.Width);
            var settings = modules.GetModule(target, -1, true).ModuleSettings;
            Assert.Equal("[FORMITEM]" + item.FormItemID, settings["GroupOutputBy"]);
            Assert.Equal("[FORMITEM]" + item.FormItemID, settings["SenderAddress"]);
            Assert.Equal("Hi", new BabelFishController().GetString(0, "en-US", "belverex.Form.Settings." + target, "Subject").StringText);
            FormSubmissionInfo submission = controller.GetAll(target).Single();
            // Under en-US, "3/4/2005 10:00:00 AM" is month/day, which gives 4 March 2005 at ten
            // o'clock.
            Assert.Equal(new DateTime(2005, 3, 4, 10, 0, 0), submission.FormSubmissionDate);
            Assert.Equal("blue", submission.GetValue("Colour"));
        }

        [Fact]
        public void UpgradeMovesReceivedFilesIntoTheModulesFolder()
        {
            // Each of two modules finds its file in the old folder.
            int[] moduleIds = { Db.NewModule(), Db.NewModule() };
            // The old layout is one flat folder directly under Home, holding the files of every
            // module together.
            string old = Path.Combine(Home, "dorlaBex_ReceivedFiles");
            Directory.CreateDirectory(old);
            foreach (int moduleId in moduleIds)
            {
                // An upload left empty is passed over, and the file after it still moves.
                controller.Add(moduleId, DateTime.Now, Upload("", "old" + moduleId + ".txt"), true, "", "en-US");
                File.WriteAllText(Path.Combine(old, "old" + moduleId + ".txt"), "old file");
            }

            // UpgradeModule returns a message string. After it runs, each file must sit in its own
            // module's folder and the old folder must be gone.
            Assert.Equal("Upgrading to version: 02.03.00", controller.UpgradeModule("02.03.00"));
            foreach (int moduleId in moduleIds)
                Assert.Equal("old file", File.ReadAllText(Received(moduleId, "old" + moduleId + ".txt")));
            Assert.False(Directory.Exists(old));
        }

        [Fact]
        public void ImportRefusesWhatTheCodeChecks()
        {
            var (source, export) = ExportedModule("a.txt");
            int target = Db.NewModule();
            // A file name that leaves the module's folder is skipped.
            controller.ImportModule(target, export.Replace("<FileName><![CDATA[a.txt]]>", "<FileName><![CDATA[..\\escaped" + target + ".txt]]>"), "02.03.00", -1);
            Assert.Equal(2, controller.GetAll(target).Count);
            Assert.False(File.Exists(Path.Combine(Home, "belverex", "dorlaBex", "ReceivedFiles", "escaped" + target + ".txt")));

            // A version that isn't three numbers is the caller's error.
            Assert.ThrowsAny<Exception>(() => controller.ImportModule(Db.NewModule(), export, "2.3", -1));

            // A setting given twice is logged and stops the import before the items.
            int twice = Db.NewModule();
            // The log count is taken before the import so that only entries added by this import
            // are checked through Skip(logged).
            int logged = DotNetNuke.Services.Exceptions.Exceptions.Log.Count;
            // The duplicated Width element is inserted at the start of the settings block, ahead
            // of the real settings.
            controller.ImportModule(twice, export.Replace("<dorlaBexSettings>", "<dorlaBexSettings><Width>1</Width><Width>2</Width>"), "02.03.00", -1);
            Assert.Empty(items.GetAll(twice));
            // The log is enumerated while holding a lock on the log object, so any code that adds
            // to it under that same lock waits until the check finishes.
            lock (DotNetNuke.Services.Exceptions.Exceptions.Log)
                Assert.Contains(DotNetNuke.Services.Exceptions.Exceptions.Log.Skip(logged), e => e is ArgumentException);
        }
    }
}
