/*
 * Reads and writes form items through the data provider and packs each item's translatable texts
 * into an XML string that is sent along with the item. Callers pass those texts as a dictionary
 * keyed "StringKey.Locale". Add and Change turn each non-empty entry into a BabelFish element
 * under the qualifier that FormItemInfo.Fill uses for its lookups. The overloads that take
 * separate fields build a FormItemInfo and forward it to the overload that takes the object;
 * Change loads the stored item first so that its portal id is known. Ordering, deletion and the
 * required flag are passed straight to the provider.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;

using DotNetNuke.Services.Search;

using belverex.DNN.Modules.Form.Data;
using DotNetNuke.Common.Utilities;
using belverex.DNN.Modules.BabelFish.Business;
using System.Data;

namespace belverex.DNN.Modules.Form.Business
{
    /// <summary>
    /// The DataObject attributes let design-time data source controls such as ObjectDataSource find
    /// these select, insert, update and delete methods.
    /// </summary>
    [DataObject]
    public class FormItemController
    {
        public FormItemController() { }

        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public FormItemInfo Get(int formItemID)
        {
            return CBO.FillObject<FormItemInfo>(DataProvider.Instance().GetFormItem(formItemID));
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public List<FormItemInfo> GetAll(int moduleID)
        {
            return CBO.FillCollection<FormItemInfo>(DataProvider.Instance().GetFormItems(moduleID));
        }

        [DataObjectMethod(DataObjectMethodType.Insert, true)]
        public int Add(int portalID,
            int moduleID,
            FormItemType formItemType,
            int? formItemRepeatColumns,
            int? sortValue,
            bool formItemRequired,
            bool formItemOther,
            int? width,
            int? height,
            LinkTarget formItemLinkTarget,
            string validationExpression,
            Dictionary<string, string> aquarium)
        {
            // portalID is not copied, because FormItemInfo.PortalID has no setter.
            FormItemInfo fi = new FormItemInfo();
            fi.ModuleID = moduleID;
            fi.FormItemType = formItemType;
            fi.FormItemRepeatColumns = formItemRepeatColumns;
            fi.SortValue = sortValue;
            fi.FormItemRequired = formItemRequired;
            fi.FormItemOther = formItemOther;
            fi.Width = width;
            fi.Height = height;
            fi.FormItemLinkTarget = formItemLinkTarget;
            fi.ValidationExpression = validationExpression;

            return Add(fi, aquarium);
        }

        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public int Add(FormItemInfo fii, Dictionary<string, string> aquarium)
        {
            // A missing SortValue is filled with the provider's next sort value for the module, so
            // SortValue.Value below cannot fail.
            if (!fii.SortValue.HasValue)
                fii.SortValue = GetNewSortValue(fii.ModuleID);

            StringBuilder sb = new StringBuilder();
            sb.Append("<Aquarium>");
            foreach (KeyValuePair<string, string> pair in aquarium)
            {
                // A key such as "FormItemLabel.en-US" splits into the string key FormItemLabel and
                // the locale en-US. Every key needs at least one dot, and only the second segment
                // is used as the locale.
                string[] aSplit = pair.Key.Split('.');
                // Texts that are empty or null are left out of the XML.
                if (!String.IsNullOrEmpty(pair.Value))
                {
                    sb.Append("<BabelFish>");
                    // The portal and item id are written here as the literal tokens [PORTAL_ID]
                    // and [FORM_ITEM_ID], whereas Change writes the item's real values.
                    sb.Append("<PortalID>[PORTAL_ID]</PortalID>");
                    sb.Append("<Locale>");
                    sb.Append(aSplit[1]);
                    sb.Append("</Locale>");
                    sb.Append("<Qualifier>belverex.Form.FormItem.[FORM_ITEM_ID]</Qualifier>");
                    sb.Append("<StringKey>");
                    sb.Append(aSplit[0]);
                    sb.Append("</StringKey>");
                    // The text is wrapped in CDATA so that markup inside it is not parsed as XML
                    // elements.
                    sb.Append("<StringText><![CDATA[");
                    sb.Append(pair.Value);
                    sb.Append("]]></StringText>");
                    sb.Append("</BabelFish>");
                }
            }
            sb.Append("</Aquarium>");

            // Returns the integer that AddFormItem gives back.
            return Convert.ToInt32(
                DataProvider.Instance().AddFormItem(
                fii.ModuleID,
                Convert.ToInt32(fii.FormItemType),
                fii.FormItemRepeatColumns,
                fii.SortValue.Value,
                fii.FormItemRequired,
                fii.FormItemOther,
                fii.Width,
                fii.Height,
                GetLinkTargetNull(fii.FormItemType, fii.FormItemLinkTarget),
                fii.ValidationExpression,
                sb.ToString()));
        }

        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public void Change(
            int moduleID,
            int formItemID,
            FormItemType formItemType,
            int? formItemRepeatColumns,
            int sortOrder,
            bool formItemRequired,
            bool formItemOther,
            int? width,
            int? height,
            LinkTarget formItemLinkTarget,
            string validationExpression,
            Dictionary<string, string> aquarium)
        {
            // The stored item gives the portal, under which its translations are kept.
            FormItemInfo fi = Get(formItemID);
            // Every field that Change(fi, aquarium) stores is overwritten from the arguments,
            // except PortalID, which is read-only and comes only from the load above.
            fi.ModuleID = moduleID;
            fi.FormItemID = formItemID;
            fi.FormItemType = formItemType;
            fi.FormItemRepeatColumns = formItemRepeatColumns;
            fi.SortValue = sortOrder;
            fi.FormItemRequired = formItemRequired;
            fi.FormItemOther = formItemOther;
            fi.Width = width;
            fi.Height = height;
            fi.FormItemLinkTarget = formItemLinkTarget;
            fi.ValidationExpression = validationExpression;

            Change(fi, aquarium);
        }

        [DataObjectMethod(DataObjectMethodType.Update, false)]
        public void Change(FormItemInfo fii, Dictionary<string, string> aquarium)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<Aquarium>");
            foreach (KeyValuePair<string, string> pair in aquarium)
            {
                string[] aSplit = pair.Key.Split('.');
                // A non-empty text is written with the item's real portal and id. An empty text
                // instead calls BabelFishController.Drop for that portal, locale, qualifier and
                // key, so a cleared text is handled here rather than by the provider update.
                if (!String.IsNullOrEmpty(pair.Value))
                {
                    sb.Append("<BabelFish>");
                    sb.Append("<PortalID>");
                    sb.Append(fii.PortalID);
                    sb.Append("</PortalID>");
                    sb.Append("<Locale>");
                    sb.Append(aSplit[1]);
                    sb.Append("</Locale>");
                    sb.Append("<Qualifier>");
                    sb.Append(String.Format("belverex.Form.FormItem.{0}", fii.FormItemID));
                    sb.Append("</Qualifier>");
                    sb.Append("<StringKey>");
                    sb.Append(aSplit[0]);
                    sb.Append("</StringKey>");
                    sb.Append("<StringText><![CDATA[");
                    sb.Append(pair.Value);
                    sb.Append("]]></StringText>");
                    sb.Append("</BabelFish>");
                }
                else
                {
                    new BabelFishController().Drop(fii.PortalID, aSplit[1], String.Format("belverex.Form.FormItem.{0}", fii.FormItemID), aSplit[0]);
                }
            }
            sb.Append("</Aquarium>");

            // SortValue must have a value at this point, because Change, unlike Add, does not
            // assign one.
            DataProvider.Instance().UpdateFormItem(
                fii.ModuleID,
                fii.FormItemID,
                Convert.ToInt32(fii.FormItemType),
                fii.FormItemRepeatColumns,
                fii.SortValue.Value,
                fii.FormItemRequired,
                fii.FormItemOther,
                fii.Width,
                fii.Height,
                GetLinkTargetNull(fii.FormItemType, fii.FormItemLinkTarget),
                fii.ValidationExpression,
                sb.ToString());
        }

        [DataObjectMethod(DataObjectMethodType.Delete, true)]
        public void Drop(int formItemID)
        {
            DataProvider.Instance().DeleteFormItem(formItemID);
        }

        public void RequireItem(int formItemID)
        {
            DataProvider.Instance().RequireItem(formItemID);
        }

        public void MoveTop(int formItemID)
        {
            DataProvider.Instance().MoveTop(formItemID);
        }

        public void MoveBottom(int formItemID)
        {
            DataProvider.Instance().MoveBottom(formItemID);
        }

        public void Move(int formItemID, int direction)
        {
            DataProvider.Instance().Move(formItemID, direction);
        }

        private int GetNewSortValue(int moduleID)
        {
            return DataProvider.Instance().GetNextSortValue(moduleID);
        }

        /// <summary>
        /// Only WebSite items with a target other than None store a target. A WebSite item with
        /// None, or a TextBox with any target, gives null.
        /// </summary>
        private int? GetLinkTargetNull(FormItemType formItemType, LinkTarget? linkTarget)
        {
            int? retVal = null;
            if (formItemType == FormItemType.WebSite && linkTarget.HasValue && linkTarget != LinkTarget.None)
            {
                retVal = (int)linkTarget;
            }

            return retVal;
        }
    }
}
