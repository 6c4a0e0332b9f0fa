/*
 * Declares the storage operations for form items and form submissions and hands out one concrete
 * provider. The static constructor asks DotNetNuke's reflection helper for the configured "data"
 * provider in the belverex.DNN.Modules.Form.Data namespace, and Instance returns that same object
 * on every call. FormItemController uses the item methods, passing the translated texts as one XML
 * string.
 */
using System;
using System.Data;
using DotNetNuke;

namespace belverex.DNN.Modules.Form.Data
{
    public abstract class DataProvider
    {
        private const string PROVIDER_TYPE = "data";
        private static DataProvider provider;

        /// <summary>
        /// A static constructor runs once, before the type is first used, so the provider is
        /// created before Instance can be called.
        /// </summary>
        static DataProvider()
        {
            CreateProvider();
        }

        private static void CreateProvider()
        {
            if (provider == null)
            {
                provider = (DataProvider)DotNetNuke.Framework.Reflection.CreateObject(PROVIDER_TYPE, "belverex.DNN.Modules.Form.Data", "");
            }
        }

        public static DataProvider Instance()
        {
            return provider;
        }

        /// <summary>
        /// aquarium is the XML of translated texts built by FormItemController.Add.
        /// formItemLinkTarget is null unless the item is a WebSite item with a target, and
        /// FormItemController.Add returns this method's result unchanged.
        /// </summary>
        public abstract int AddFormItem(int moduleID,
            int formItemType,
            int? formItemRepeatColumns,
            int sortOrder,
            bool formItemRequired,
            bool formItemOther,
            int? width,
            int? height,
            int? formItemLinkTarget,
            string validationExpression,
            string aquarium);

        public abstract IDataReader GetFormItem(int formItemID);

        public abstract IDataReader GetFormItems(int moduleID);

        /// <summary>
        /// The same rules apply as for AddFormItem, except that the texts in aquarium carry the
        /// item's real portal and id.
        /// </summary>
        public abstract void UpdateFormItem(int moduleID,
            int formItemID,
            int formItemType,
            int? formItemRepeatColumns,
            int sortOrder,
            bool formItemRequired,
            bool formItemOther,
            int? width,
            int? height,
            int? formItemLinkTarget,
            string validationExpression,
            string aquarium);

        public abstract void DeleteFormItem(int formItemID);

        /// <summary>
        /// Called by FormItemController.Add when a new item has no SortValue.
        /// </summary>
        public abstract int GetNextSortValue(int moduleID);

        public abstract void RequireItem(int formItemID);

        public abstract void MoveTop(int formItemID);

        public abstract void MoveBottom(int formItemID);

        public abstract void Move(int formItemID, int direction);

        public abstract int AddFormSubmission(int moduleID,
            DateTime formSubmissionDate,
            string formSubmission,
            bool formSubmissionApproved,
            string formSubmissionIPAddress,
            string formSubmissionLocale);

        public abstract IDataReader GetFormSubmission(int formSubmissionID);

        public abstract IDataReader GetFormSubmissions(int moduleID);

        public abstract IDataReader GetCurrentFormSubmissions(int moduleID, DateTime formSubmissionDate);

        public abstract IDataReader GetPublicFormSubmissions(int moduleID, DateTime formSubmissionDate);

        public abstract void UpdateFormSubmission(int moduleID,
            int formSubmissionID,
            DateTime formSubmissionDate,
            string formSubmission,
            bool formSubmissionApproved,
            string formSubmissionIPAddress,
            string formSubmissionLocale);

        public abstract void DeleteFormSubmission(int formSubmissionID);

        public abstract void DeleteAllFormSubmissions(int moduleID);
    }
}
