/*
 * Carries one form item: its stored layout and validation fields, plus five texts in one locale.
 * When CBO hydrates an item, Fill copies the row's columns and then looks up each text in
 * BabelFish by portal, locale, the qualifier belverex.Form.FormItem.{id} and a fixed key. Every
 * item loaded therefore costs five lookups. PortalID has no setter and is filled only by the full
 * constructor or by Fill, which is why FormItemController.Change loads an item before saving it.
 */
using System;
using System.Text;
using DotNetNuke.Entities.Modules;
using System.Data;
using DotNetNuke.Common.Utilities;
using belverex.DNN.Modules.BabelFish.Business;

namespace belverex.DNN.Modules.Form.Business
{
    public class FormItemInfo : IHydratable
    {
        #region private members

        /// <summary>
        /// Set by the full constructor, or in Fill from the data reader.
        /// </summary>
        private int _portalID;
        private string _locale;
        /// <summary>
        /// Created on first use by the BabelFishController property and reused for each lookup in
        /// Fill.
        /// </summary>
        private BabelFishController babelFishController;

        #endregion

        #region CLR Members

        protected BabelFishController BabelFishController
        {
            get
            {
                if (babelFishController == null)
                {
                    babelFishController = new BabelFishController();
                }
                return babelFishController;
            }
        }

        #endregion

        #region Properties

        public int PortalID
        {
            get
            {
                return _portalID;
            }
        }

        public int ModuleID { get; set; }

        public int FormItemID { get; set; }

        public FormItemType FormItemType { get; set; }

        public int? FormItemRepeatColumns { get; set; }

        public int? SortValue { get; set; }

        public bool FormItemRequired { get; set; }

        public bool FormItemOther { get; set; }

        public string FormItemOtherValue { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        public LinkTarget? FormItemLinkTarget { get; set; }

        public string ValidationExpression { get; set; }

        /// <summary>
        /// An empty or null locale falls back to the current culture's name, for example en-US, and
        /// that name is then kept, so later culture changes do not affect this object.
        /// </summary>
        public string Locale
        {
            get
            {
                if (String.IsNullOrEmpty(_locale))
                {
                    _locale = System.Globalization.CultureInfo.CurrentCulture.Name;
                }
                return _locale;
            }
            set
            {
                _locale = value;
            }
        }

        public string FormItemValue { get; set; }
        public string FormItemSelectedValue { get; set; }
        public string FormItemOriginalFileName { get; set; }
        public string FormItemLabel { get; set; }
        public string FormItemHelpText { get; set; }
        public string FormItemTemplate { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every text null except FormItemTemplate, which starts as an empty string.
        /// </summary>
        public FormItemInfo()
        {
            FormItemTemplate = string.Empty;
        }

        public FormItemInfo(
            int portalID,
            int moduleID,
            int formItemID,
            FormItemType formItemType,
            int? formItemRepeatColumns,
            int sortValue,
            bool formItemRequired,
            bool formItemOther,
            int? width,
            int? height,
            LinkTarget? formItemLinkTarget,
            string validationExpression,
            string locale,
            string formItemValue,
            string formItemSelectedValue,
            string formItemLabel,
            string formItemHelpText,
            string formItemTemplate)
        {
            _portalID = portalID;
            ModuleID = moduleID;
            FormItemID = formItemID;
            FormItemType = formItemType;
            FormItemRepeatColumns = formItemRepeatColumns;
            SortValue = sortValue;
            FormItemRequired = formItemRequired;
            FormItemOther = formItemOther;
            Width = width;
            Height = height;
            FormItemLinkTarget = formItemLinkTarget;
            ValidationExpression = validationExpression;
            Locale = locale;
            FormItemValue = formItemValue;
            FormItemSelectedValue = formItemSelectedValue;
            FormItemLabel = formItemLabel;
            FormItemHelpText = formItemHelpText;
            FormItemTemplate = formItemTemplate;
        }

        #endregion

        #region IHydratable

        public void Fill(IDataReader dr)
        {
            // PortalID and FormItemID must be read before the lookups below, because both go into
            // every BabelFish query.
            _portalID = Convert.ToInt32(Null.SetNull(dr["PortalID"], PortalID));
            ModuleID = Convert.ToInt32(Null.SetNull(dr["ModuleID"], ModuleID));
            FormItemID = Convert.ToInt32(Null.SetNull(dr["FormItemID"], FormItemID));
            FormItemType = (FormItemType)Convert.ToInt32(Null.SetNull(dr["FormItemType"], FormItemType));
            FormItemRepeatColumns = (int?)Null.SetNull(dr["FormItemRepeatColumns"], FormItemRepeatColumns);
            SortValue = (int?)Null.SetNull(dr["SortValue"], SortValue);
            FormItemRequired = Convert.ToBoolean(Null.SetNull(dr["FormItemRequired"], FormItemRequired));
            FormItemOther = Convert.ToBoolean(Null.SetNull(dr["FormItemOther"], FormItemOther));
            Width = (int?)Null.SetNull(dr["Width"], Width);
            Height = (int?)Null.SetNull(dr["Height"], Height);
            FormItemLinkTarget = (LinkTarget)Convert.ToInt32(Null.SetNull(dr["FormItemLinkTarget"], FormItemLinkTarget));
            ValidationExpression = Convert.ToString(Null.SetNull(dr["ValidationExpression"], ValidationExpression));

            // The qualifier "belverex.Form.FormItem.{id}" and the string keys must match what
            // FormItemController writes. A missing translation yields an empty string, never null.
            BabelFishInfo bf = BabelFishController.GetString(PortalID, Locale, "belverex.Form.FormItem." + FormItemID, "FormItemValue");
            FormItemValue = bf == null ? string.Empty : bf.DisplayValue;
            bf = BabelFishController.GetString(PortalID, Locale, "belverex.Form.FormItem." + FormItemID, "FormItemSelectedValue");
            FormItemSelectedValue = bf == null ? string.Empty : bf.DisplayValue;
            bf = BabelFishController.GetString(PortalID, Locale, "belverex.Form.FormItem." + FormItemID, "FormItemLabel");
            FormItemLabel = bf == null ? string.Empty : bf.DisplayValue;
            bf = BabelFishController.GetString(PortalID, Locale, "belverex.Form.FormItem." + FormItemID, "FormItemHelpText");
            FormItemHelpText = bf == null ? string.Empty : bf.DisplayValue;
            bf = BabelFishController.GetString(PortalID, Locale, "belverex.Form.FormItem." + FormItemID, "FormItemTemplate");
            FormItemTemplate = bf == null ? string.Empty : bf.DisplayValue;
        }

        /// <summary>
        /// KeyID maps onto FormItemID, the key that IHydratable exposes.
        /// </summary>
        public int KeyID { get { return FormItemID; } set { FormItemID = value; } }

        #endregion
    }
}
