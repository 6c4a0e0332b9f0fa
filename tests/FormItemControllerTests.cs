/*
 * Calls FormItemController straight against the database: adding items with their texts given as
 * "Property.locale" keys, reading them back, changing, dropping and reordering them. Culture.In
 * decides which language's texts a read returns. Each test makes its own module, so sort values
 * and lists start fresh.
 */
using System.Collections.Generic;
using System.Linq;
using belverex.DNN.Modules.Form.Business;
using Xunit;

namespace belverex.DNN.Modules.Form.Tests
{
    public class FormItemControllerTests
    {
        private readonly FormItemController controller = new FormItemController();

        /// <summary>
        /// Adds a text box item with only an English label; the items it makes get sort values in
        /// the order they are added.
        /// </summary>
        private int Add(int moduleId, string label)
        {
            return controller.Add(0, moduleId, FormItemType.TextBox, null, null, false, false, null, null, LinkTarget.None, null,
                new Dictionary<string, string> { { "FormItemLabel.en-US", label } });
        }

        /// <summary>
        /// Gives the labels in the order GetAll returns them, which the move test takes as the sort
        /// order.
        /// </summary>
        private List<string> Labels(int moduleId)
        {
            return Culture.In("en-US", () => controller.GetAll(moduleId)).Select(i => i.FormItemLabel).ToList();
        }

        [Fact]
        public void AddedItemComesBackWithItsTextsInEachLanguage()
        {
            int moduleId = Db.NewModule();
            // The test reads back true as FormItemRequired, 30 as Width and "^a" as
            // ValidationExpression.
            int id = controller.Add(0, moduleId, FormItemType.TextBox, null, null, true, false, 30, null, LinkTarget.None, "^a", new Dictionary<string, string>
            {
                { "FormItemLabel.en-US", "Name & <more>" }, { "FormItemLabel.de-DE", "Name" }, { "FormItemHelpText.en-US", "" }
            });

            FormItemInfo item = Culture.In("en-US", () => controller.Get(id));
            Assert.Equal(moduleId, item.ModuleID);
            Assert.Equal(FormItemType.TextBox, item.FormItemType);
            Assert.Equal(30, item.Width);
            Assert.Null(item.Height);
            Assert.True(item.FormItemRequired);
            Assert.Equal("^a", item.ValidationExpression);
            // The module's first item gets sort value 1.
            Assert.Equal(1, item.SortValue);
            // The label comes back exactly as given, with no HTML encoding of the ampersand or the
            // brackets.
            Assert.Equal("Name & <more>", item.FormItemLabel);
            Assert.Equal("", item.FormItemHelpText);
            // Read under de-DE, the same item gives its German label.
            Assert.Equal("Name", Culture.In("de-DE", () => controller.GetAll(moduleId)[0].FormItemLabel));
        }

        [Fact]
        public void ChangeReplacesTextsAndDropsAnEmptiedOne()
        {
            int moduleId = Db.NewModule();
            int id = controller.Add(0, moduleId, FormItemType.WebSite, null, null, false, false, null, null, LinkTarget.Blank, null, new Dictionary<string, string>
            {
                { "FormItemLabel.en-US", "Site" }, { "FormItemLabel.de-DE", "Seite" }
            });
            FormItemInfo item = controller.Get(id);
            Assert.Equal(LinkTarget.Blank, item.FormItemLinkTarget);

            item.FormItemType = FormItemType.TextBox;
            item.Height = 4;
            // The item object carries the changed fields; the dictionary replaces the texts, and
            // the emptied German label is removed.
            controller.Change(item, new Dictionary<string, string> { { "FormItemLabel.en-US", "Home page" }, { "FormItemLabel.de-DE", "" } });

            item = Culture.In("en-US", () => controller.Get(id));
            Assert.Equal("Home page", item.FormItemLabel);
            Assert.Equal(4, item.Height);
            // The link target is kept only for web site items.
            Assert.Equal(0, (int)item.FormItemLinkTarget);
            Assert.Equal("", Culture.In("de-DE", () => controller.Get(id)).FormItemLabel);

            // Changed field by field, an item of another portal keeps its texts under that portal.
            int inPortal1 = Db.NewModule(1);
            id = Add(inPortal1, "Name");
            controller.Change(inPortal1, id, FormItemType.TextBox, null, 1, false, false, null, null, LinkTarget.None, null,
                new Dictionary<string, string> { { "FormItemLabel.en-US", "Full name" } });
            // Reading under en-US finds the changed label of the portal 1 item.
            Assert.Equal("Full name", Culture.In("en-US", () => controller.Get(id)).FormItemLabel);
        }

        [Fact]
        public void DropRemovesTheItemAndItsTexts()
        {
            int moduleId = Db.NewModule();
            int id = Add(moduleId, "Gone");
            controller.Drop(id);
            Assert.Null(controller.Get(id));
            // PostgreSQL's count(*) is a bigint, so the scalar is a long and the comparison needs
            // 0L; no text rows for the item's qualifier may be left.
            Assert.Equal(0L, Db.Scalar("SELECT count(*) FROM babelfish WHERE qualifier = @p0", "belverex.Form.FormItem." + id));
        }

        [Fact]
        public void MovesReorderTheModulesItems()
        {
            int moduleId = Db.NewModule();
            // a, b and c get sort values 1, 2 and 3; the item in another module shows that moves
            // stay within one module.
            int a = Add(moduleId, "a"), b = Add(moduleId, "b"), c = Add(moduleId, "c");
            int other = Add(Db.NewModule(), "other");

            // Move swaps with the neighbour in the given direction: a moves down past b, then c
            // moves up past a, giving b, c, a.
            controller.Move(a, 1);
            Assert.Equal(new[] { "b", "a", "c" }, Labels(moduleId));
            controller.Move(c, -1);
            Assert.Equal(new[] { "b", "c", "a" }, Labels(moduleId));
            // MoveTop and MoveBottom send an item to either end and keep the others in their
            // order.
            controller.MoveTop(a);
            Assert.Equal(new[] { "a", "b", "c" }, Labels(moduleId));
            controller.MoveBottom(a);
            Assert.Equal(new[] { "b", "c", "a" }, Labels(moduleId));
            // At an end there is no neighbour to swap with.
            controller.Move(a, 1);
            controller.Move(b, -1);
            Assert.Equal(new[] { "b", "c", "a" }, Labels(moduleId));
            // The other module's single item still has sort value 1 after all the moves.
            Assert.Equal(1, controller.Get(other).SortValue);
        }

        [Fact]
        public void RequireMarksTheItemRequired()
        {
            int id = Add(Db.NewModule(), "x");
            // The item was added with FormItemRequired false.
            controller.RequireItem(id);
            Assert.True(controller.Get(id).FormItemRequired);
        }

        [Fact]
        public void NewItemsFollowTheLastOneAndKeepAGivenSortValue()
        {
            int moduleId = Db.NewModule();
            Add(moduleId, "first");
            var item = new FormItemInfo { ModuleID = moduleId, FormItemType = FormItemType.Label, SortValue = 7 };
            // A label item needs only its value text, and the sort value of 7 set on it is kept.
            controller.Add(item, new Dictionary<string, string> { { "FormItemValue.en-US", "text" } });
            Add(moduleId, "after");
            // New items go after the highest sort value, not after the count: "after" gets 7 + 1 =
            // 8, not 3.
            Assert.Equal(new int?[] { 1, 7, 8 }, controller.GetAll(moduleId).Select(i => i.SortValue).ToArray());
        }
    }
}
