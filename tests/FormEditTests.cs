/*
 * Drives the module's edit page over HTTP, posting clicks on its update link, its language list
 * and its type list, then reads what was stored through FormItemController with the thread culture
 * choosing the language of the texts. Each test makes a module of its own, so the items one test
 * stores never show up in another's lists. The tests need both the example site and its database
 * running.
 */
using System.Linq;
using belverex.DNN.Modules.Form.Business;
using Xunit;

namespace belverex.DNN.Modules.Form.Tests
{
    /// <summary>The edit screen, driven over HTTP through the started example site (test.sh starts it).</summary>
    public class FormEditTests
    {
        /// <summary>
        /// Update is the UniqueID of the link child inside the update CommandButton; posting with
        /// Locale as the event target switches the language shown in the text boxes.
        /// </summary>
        private const string Update = "FormEdit$UpdateButton$link", Locale = "FormEdit$FormItemLocaleSelector$locale";
        /// <summary>
        /// This controller reads the database directly, not through the site.
        /// </summary>
        private readonly FormItemController controller = new FormItemController();

        [Fact]
        public void EditorSavesTextsInTwoLanguagesReopensAndDropsAnEmptiedOne()
        {
            int moduleId = Db.NewModule();
            var browser = new Browser().Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit");
            // The English texts and the switch to German go in one post; the label box then comes
            // back empty because nothing is stored for de-DE yet.
            browser.Post(Locale, ("FormItemLabelTextBox", "Name"), ("FormItemHelpTextTextBox", "Your name"), ("FormItemLocaleSelector$locale", "de-DE"));
            Assert.Equal("", browser.Fields()["FormEdit$FormItemLabelTextBox"]);
            // The markup is entered on purpose: the later read expects "Vorname" alone, so the
            // tags are not kept in the stored label.
            browser.Post(Update, ("FormItemLabelTextBox", "<i>Vorname</i>"));
            Assert.EndsWith("Default.aspx?tabid=2", browser.Url);

            // Single also asserts that exactly one item was created for the module.
            var item = Culture.In("en-US", () => controller.GetAll(moduleId)).Single();
            // No type was picked, so the item keeps the type the page starts with.
            Assert.Equal(FormItemType.TextBox, item.FormItemType);
            Assert.Equal("Name", item.FormItemLabel);
            Assert.Equal("Your name", item.FormItemHelpText);
            Assert.Equal("Vorname", Culture.In("de-DE", () => controller.Get(item.FormItemID)).FormItemLabel);

            browser.Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit&FormItemID=" + item.FormItemID);
            Assert.Equal("Name", browser.Fields()["FormEdit$FormItemLabelTextBox"]);
            // The English edit made before the switch survives it: "Full name" is what English
            // reads back after the update.
            browser.Post(Locale, ("FormItemLabelTextBox", "Full name"), ("FormItemLocaleSelector$locale", "de-DE"));
            Assert.Equal("Vorname", browser.Fields()["FormEdit$FormItemLabelTextBox"]);
            browser.Post(Update, ("FormItemLabelTextBox", ""));

            Assert.Equal("Full name", Culture.In("en-US", () => controller.Get(item.FormItemID)).FormItemLabel);
            // The emptied German label reads back as "", not as the English text.
            Assert.Equal("", Culture.In("de-DE", () => controller.Get(item.FormItemID)).FormItemLabel);
        }

        [Fact]
        public void AnEmptyLabelInTheDefaultLanguageIsRefused()
        {
            int moduleId = Db.NewModule();
            var browser = new Browser().Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit");
            // The page comes back with the message instead of redirecting, so nothing is stored.
            browser.Post(Update, ("FormItemLabelTextBox", ""));
            Assert.Contains("Please enter a label.", browser.Html);

            // A label given only in German is refused as well, since the check is made on the
            // default language's text.
            browser.Post(Locale, ("FormItemLocaleSelector$locale", "de-DE"));
            browser.Post(Update, ("FormItemLabelTextBox", "Nur deutsch"));
            Assert.Contains("The label is missing in the portal's default language.", browser.Html);
            Assert.Empty(controller.GetAll(moduleId));
        }

        [Fact]
        public void TheChecksFollowTheTypePickedInTheList()
        {
            // A new item's value is checked against its type, even when another language is shown.
            int moduleId = Db.NewModule();
            var browser = new Browser().Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit");
            // The type list posts back on its own; the posted value is the enum's number.
            browser.Post("FormEdit$FormItemTypeList", ("FormItemTypeList", ((int)FormItemType.DropDownList).ToString()));
            browser.Post(Locale, ("FormItemLabelTextBox", "City"), ("FormItemLocaleSelector$locale", "de-DE"));
            // A drop-down list needs its value text, and the check runs in the default language
            // although German is shown.
            browser.Post(Update);
            Assert.Contains("The value is missing in the portal's default language.", browser.Html);
            Assert.Empty(controller.GetAll(moduleId));

            // After a type change the label is still required in the default language alone.
            browser.Post("FormEdit$FormItemTypeList", ("FormItemTypeList", ((int)FormItemType.TextArea).ToString()));
            // The English label "City" entered earlier is still kept by the page, so an empty
            // German box does not block the update, and the redirect proves it was saved.
            browser.Post(Update, ("FormItemLabelTextBox", ""));
            Assert.EndsWith("Default.aspx?tabid=2", browser.Url);

            // A stored list changed to a text box needs no value.
            int id = controller.Add(0, moduleId, FormItemType.DropDownList, null, null, false, false, null, null, LinkTarget.None, null,
                new System.Collections.Generic.Dictionary<string, string> { { "FormItemLabel.en-US", "Size" }, { "FormItemValue.en-US", "S;M" } });
            browser.Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit&FormItemID=" + id);
            browser.Post("FormEdit$FormItemTypeList", ("FormItemTypeList", ((int)FormItemType.TextBox).ToString()));
            // Once the type is a text box the emptied value box passes the checks.
            browser.Post(Update, ("FormItemValuesTextBox", ""));
            Assert.EndsWith("Default.aspx?tabid=2", browser.Url);
            Assert.Equal(FormItemType.TextBox, controller.Get(id).FormItemType);
        }

        [Fact]
        public void ANewDateItemKeepsItsDefaultDateAndRefusesOtherText()
        {
            int moduleId = Db.NewModule();
            var browser = new Browser().Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit");
            browser.Post("FormEdit$FormItemTypeList", ("FormItemTypeList", ((int)FormItemType.Date).ToString()));
            // The date checks refuse text that does not parse as a date.
            browser.Post(Update, ("FormItemLabelTextBox", "Born"), ("FormItemValuesTextBox", "no date"));
            Assert.Contains("The value is not a valid date.", browser.Html);
            // The date stays a date through a language switch.
            browser.Post(Locale, ("FormItemLabelTextBox", "Born"), ("FormItemValuesTextBox", "3/4/2001"), ("FormItemLocaleSelector$locale", "de-DE"));
            browser.Post(Locale, ("FormItemLocaleSelector$locale", "en-US"));
            Assert.Equal("3/4/2001", browser.Fields()["FormEdit$FormItemValuesTextBox"]);
            browser.Post(Update);

            var item = Culture.In("en-US", () => controller.GetAll(moduleId)).Single();
            Assert.Equal(FormItemType.Date, item.FormItemType);
            // The stored value is DateTime.ToBinary as decimal text; "3/4/2001" read in en-US
            // order is 4 March 2001.
            Assert.Equal(new System.DateTime(2001, 3, 4).ToBinary().ToString(), item.FormItemValue);
            browser.Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit&FormItemID=" + item.FormItemID);
            // Reopening shows the stored binary date formatted back in en-US order.
            Assert.Equal("3/4/2001", browser.Fields()["FormEdit$FormItemValuesTextBox"]);
        }
    }
}
