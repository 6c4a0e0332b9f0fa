using System.Linq;
using belverex.DNN.Modules.Form.Business;
using Xunit;

namespace belverex.DNN.Modules.Form.Tests
{
    /// <summary>The edit screen, driven over HTTP through the started example site (test.sh starts it).</summary>
    public class FormEditTests
    {
        private const string Update = "FormEdit$UpdateButton$link", Locale = "FormEdit$FormItemLocaleSelector$locale";
        private readonly FormItemController controller = new FormItemController();

        [Fact]
        public void EditorSavesTextsInTwoLanguagesReopensAndDropsAnEmptiedOne()
        {
            int moduleId = Db.NewModule();
            var browser = new Browser().Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit");
            browser.Post(Locale, ("FormItemLabelTextBox", "Name"), ("FormItemHelpTextTextBox", "Your name"), ("FormItemLocaleSelector$locale", "de-DE"));
            Assert.Equal("", browser.Fields()["FormEdit$FormItemLabelTextBox"]);
            browser.Post(Update, ("FormItemLabelTextBox", "<i>Vorname</i>"));
            Assert.EndsWith("Default.aspx?tabid=2", browser.Url);

            var item = Culture.In("en-US", () => controller.GetAll(moduleId)).Single();
            Assert.Equal(FormItemType.TextBox, item.FormItemType);
            Assert.Equal("Name", item.FormItemLabel);
            Assert.Equal("Your name", item.FormItemHelpText);
            Assert.Equal("Vorname", Culture.In("de-DE", () => controller.Get(item.FormItemID)).FormItemLabel);

            browser.Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit&FormItemID=" + item.FormItemID);
            Assert.Equal("Name", browser.Fields()["FormEdit$FormItemLabelTextBox"]);
            browser.Post(Locale, ("FormItemLabelTextBox", "Full name"), ("FormItemLocaleSelector$locale", "de-DE"));
            Assert.Equal("Vorname", browser.Fields()["FormEdit$FormItemLabelTextBox"]);
            browser.Post(Update, ("FormItemLabelTextBox", ""));

            Assert.Equal("Full name", Culture.In("en-US", () => controller.Get(item.FormItemID)).FormItemLabel);
            Assert.Equal("", Culture.In("de-DE", () => controller.Get(item.FormItemID)).FormItemLabel);
        }

        [Fact]
        public void AnEmptyLabelInTheDefaultLanguageIsRefused()
        {
            int moduleId = Db.NewModule();
            var browser = new Browser().Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit");
            browser.Post(Update, ("FormItemLabelTextBox", ""));
            Assert.Contains("Please enter a label.", browser.Html);

            browser.Post(Locale, ("FormItemLocaleSelector$locale", "de-DE"));
            browser.Post(Update, ("FormItemLabelTextBox", "Nur deutsch"));
            Assert.Contains("The label is missing in the portal's default language.", browser.Html);
            Assert.Empty(controller.GetAll(moduleId));
        }
    
        [Fact]
        public void ANewDateItemKeepsItsDefaultDateAndRefusesOtherText()
        {
            int moduleId = Db.NewModule();
            var browser = new Browser().Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit");
            browser.Post("FormEdit$FormItemTypeList", ("FormItemTypeList", ((int)FormItemType.Date).ToString()));
            browser.Post(Update, ("FormItemLabelTextBox", "Born"), ("FormItemValuesTextBox", "no date"));
            Assert.Contains("The value is not a valid date.", browser.Html);
            browser.Post(Update, ("FormItemLabelTextBox", "Born"), ("FormItemValuesTextBox", "3/4/2001"));

            var item = Culture.In("en-US", () => controller.GetAll(moduleId)).Single();
            Assert.Equal(FormItemType.Date, item.FormItemType);
            Assert.Equal(new System.DateTime(2001, 3, 4).ToBinary().ToString(), item.FormItemValue);
            browser.Get("Default.aspx?tabid=2&mid=" + moduleId + "&ctl=Edit&FormItemID=" + item.FormItemID);
            Assert.Equal("3/4/2001", browser.Fields()["FormEdit$FormItemValuesTextBox"]);
        }
    }
}
