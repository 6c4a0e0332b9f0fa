/*
 * Stores and reads a module's form submissions through the data provider, and moves a whole form
 * in and out of the portal as one dorlaBex XML document. The read, add, change and delete methods
 * each make a single call to DataProvider.Instance(), and CBO maps the rows it returns onto
 * FormSubmissionInfo objects. ExportModule writes settings, multilingual setting strings, form
 * items and submissions into that XML, and it embeds theme CSS and uploaded files as text.
 * ImportModule sends major version 1 content to ImportLegacy and reads newer content itself. Both
 * paths then finish in ImportSubmissions, and IsInsideFolder checks every path that is built from
 * imported names. UpgradeModule, for version 2.3.0 only, moves uploads from one shared portal
 * folder into a folder for each module.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using System.Xml;
using belverex.DNN.Modules.BabelFish.Business;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.ComponentModel;
using System.Collections;
using belverex.DNN.Modules.Form.Data;
using DotNetNuke.Services.Localization;
using belverex.IO;

namespace belverex.DNN.Modules.Form.Business
{
    /// <summary>
    /// all the stuff that deals with the 'FormSubmissions' of a belverex Form
    /// </summary>
    [DataObject]
    public class FormSubmissionController : BaseController, IPortable, IUpgradeable
    {
        /// <summary>
        /// Backing field for PortalSecurity. It is created on first read and then reused for the
        /// life of this controller instance.
        /// </summary>
        DotNetNuke.Security.PortalSecurity _portalSecurity;
        protected DotNetNuke.Security.PortalSecurity PortalSecurity
        {
            get
            {
                // ImportModule uses this instance to strip markup from the locale strings of
                // imported items.
                if (_portalSecurity == null)
                {
                    _portalSecurity = new DotNetNuke.Security.PortalSecurity();
                }
                return _portalSecurity;
            }
        }

        /// <summary>
        /// Backing field for BabelFishController, which is also created lazily.
        /// </summary>
        BabelFishController _babelFishController;
        protected BabelFishController BabelFishController
        {
            get
            {
                // It serves both directions: ExportModule reads the settings strings and per-item
                // strings through it, and both import paths add settings strings through it.
                if (_babelFishController == null)
                {
                    _babelFishController = new BabelFishController();
                }
                return _babelFishController;
            }
        }

        /// <summary>
        /// Backing field for LocaleController. ImportModule reads it only when the content has a
        /// dorlaBexMLSettings element.
        /// </summary>
        DotNetNuke.Services.Localization.LocaleController _localeController;
        protected DotNetNuke.Services.Localization.LocaleController LocaleController
        {
            get
            {
                if (_localeController == null)
                {
                    _localeController = new DotNetNuke.Services.Localization.LocaleController();
                }
                return _localeController;
            }
        }

        /// <summary>
        /// gets submission by ID
        /// </summary>
        /// <param name="formSubmissionID">ID</param>
        /// <returns>FormSubmissionInfo</returns>
        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public FormSubmissionInfo Get(int formSubmissionID)
        {
            // CBO.FillObject maps the columns of the returned reader onto the properties of
            // FormSubmissionInfo with matching names.
            return CBO.FillObject<FormSubmissionInfo>(DataProvider.Instance().GetFormSubmission(formSubmissionID));
        }
        /// <summary>
        /// gets all submissions
        /// </summary>
        /// <param name="moduleID">module id</param>
        /// <returns>list of FormSubmissionInfo</returns>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public List<FormSubmissionInfo> GetAll(int moduleID)
        {
            // Returns every submission of the module. ExportModule and MoveFiles2NewDirStructure
            // rely on this full list.
            return CBO.FillCollection<FormSubmissionInfo>(DataProvider.Instance().GetFormSubmissions(moduleID));
        }

        /// <summary>
        /// gets all formsubmisions for presentation
        /// </summary>
        /// <param name="moduleID">module id</param>
        /// <returns>list of FormSubmissionInfo</returns>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public List<FormSubmissionInfo> Get(int moduleID, DateTime formSubmissionDate)
        {
            // How the date narrows the rows is decided in the data provider's
            // GetCurrentFormSubmissions; this method only maps the result.
            return CBO.FillCollection<FormSubmissionInfo>(DataProvider.Instance().GetCurrentFormSubmissions(
                moduleID,
                formSubmissionDate));
        }

        /// <summary>
        /// gets all formsubmisions for public presentation
        /// </summary>
        /// <param name="moduleID">module id</param>
        /// <returns>list of FormSubmissionInfo</returns>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public List<FormSubmissionInfo> GetPublic(int moduleID, DateTime formSubmissionDate)
        {
            // Same mapping as the overload above, but the rows come from GetPublicFormSubmissions,
            // so the public filter is applied in the data layer.
            return CBO.FillCollection<FormSubmissionInfo>(DataProvider.Instance().GetPublicFormSubmissions(
                moduleID,
                formSubmissionDate
            ));
        }

        /// <summary>
        /// add new submission
        /// </summary>
        /// <param name="moduleID">module id</param>
        /// <param name="formSubmissionDate">date of submission</param>
        /// <param name="formSubmission">submission as XML string</param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Insert, true)]
        public int Add(int moduleID, DateTime formSubmissionDate, string formSubmission, bool formSubmissionApproved, string formSubmissionIPAddress, string formSubmissionLocale)
        {
            // Returns whatever AddFormSubmission returns. No value is checked here.
            return DataProvider.Instance().AddFormSubmission(moduleID, formSubmissionDate, formSubmission, formSubmissionApproved, formSubmissionIPAddress, formSubmissionLocale);
        }

        /// <summary>
        /// add new submission
        /// </summary>
        /// <param name="formSubmissionInfo">submission</param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public int Add(FormSubmissionInfo formSubmissionInfo)
        {
            // FormSubmissionID of the passed object is not sent, so a fresh row is created.
            // ImportSubmissions relies on this overload when it restores submissions.
            return DataProvider.Instance().AddFormSubmission(
                formSubmissionInfo.ModuleID,
                formSubmissionInfo.FormSubmissionDate,
                formSubmissionInfo.FormSubmission,
                formSubmissionInfo.FormSubmissionApproved,
                formSubmissionInfo.FormSubmissionIPAddress,
                formSubmissionInfo.FormSubmissionLocale
            );
        }

        /// <summary>
        ///  re-/store submission
        /// </summary>
        /// <param name="moduleID">module id</param>
        /// <param name="formSubmissionDate">date of submission</param>
        /// <param name="formSubmission">submission as XML string</param>
        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public void Change(int moduleID, int formSubmissionID, DateTime formSubmissionDate, string formSubmission, bool formSubmissionApproved, string formSubmissionIPAddress, string formSubmissionLocale)
        {
            // The row to update is chosen by moduleID together with formSubmissionID, and all
            // other fields are overwritten with the given values.
            DataProvider.Instance().UpdateFormSubmission(moduleID, formSubmissionID, formSubmissionDate, formSubmission, formSubmissionApproved, formSubmissionIPAddress, formSubmissionLocale);
        }

        /// <summary>
        ///  store submission
        /// </summary>
        /// <param name="formSubmissionInfo">go figure</param>
        [DataObjectMethod(DataObjectMethodType.Update, false)]
        public void Change(FormSubmissionInfo formSubmissionInfo)
        {
            // Sends every field of the info object, FormSubmissionID included, so the object must
            // come from an earlier Get or carry a valid ID.
            DataProvider.Instance().UpdateFormSubmission(
                formSubmissionInfo.ModuleID,
                formSubmissionInfo.FormSubmissionID,
                formSubmissionInfo.FormSubmissionDate,
                formSubmissionInfo.FormSubmission,
                formSubmissionInfo.FormSubmissionApproved,
                formSubmissionInfo.FormSubmissionIPAddress,
                formSubmissionInfo.FormSubmissionLocale
            );
        }

        /// <summary>
        /// delete submission by ID
        /// </summary>
        /// <param name="formSubmissionID">ID</param>
        [DataObjectMethod(DataObjectMethodType.Delete, true)]
        public void Drop(int formSubmissionID)
        {
            // Removes a single row by its ID. The related form items and uploaded files are not
            // touched here.
            DataProvider.Instance().DeleteFormSubmission(formSubmissionID);
        }

        /// <summary>
        /// delete submissions by moduleid
        /// </summary>
        /// <param name="moduleID">module id</param>
        [DataObjectMethod(DataObjectMethodType.Delete, false)]
        public void DropAll(int moduleID)
        {
            // Deletes every submission of the module in one provider call.
            DataProvider.Instance().DeleteAllFormSubmissions(moduleID);
        }

        #region Import/Export

        /// <summary>
        /// export a belverex Form
        /// </summary>
        /// <param name="moduleID">moduleid</param>
        /// <returns></returns>
        public string ExportModule(int moduleID)
        {
            // ps stays null when there is no HttpContext. In that case the whole export is skipped
            // and String.Empty is returned below, because the theme lookup needs
            // Request.PhysicalApplicationPath.
            PortalSettings ps = null;

            if (HttpContext.Current != null)
            {
                ps = PortalController.Instance.GetCurrentPortalSettings();
                // Initialize from the base class receives the portal and module before any items,
                // settings or submissions are read.
                Initialize(ps.PortalId, moduleID);

                // xml gathers the whole document. sbFiles is a scratch buffer that is reused for
                // the Files element of each submission.
                StringBuilder xml = new StringBuilder(string.Empty);
                StringBuilder sbFiles = new StringBuilder(string.Empty);

                // These four hold the form item IDs that settings point at through a [FORMITEM]
                // prefix. They stay 0 when the setting is absent, and are later written as
                // True/False flags on the matching items.
                int formItemidIsAddressSource = 0;
                int formItemidIsGroupByFormItem = 0;
                int formItemidIsRenderedAsHeadline = 0;
                int formItemidIsAddedToDropDownList = 0;

                List<FormItemInfo> fiis = (new FormItemController()).GetAll(moduleID);
                // Both lists are read before the item count is checked, so the submissions are
                // fetched even when nothing is exported.
                List<FormSubmissionInfo> fsis = this.GetAll(moduleID);
                // A module with no form items exports an empty string rather than an empty
                // dorlaBex element. Settings and submissions are then left out as well.
                if (fiis.Count > 0)
                {
                    // The element names written here are exactly the names that ImportModule and
                    // ImportSubmissions look up, so renaming one on only one side breaks the round
                    // trip.
                    xml.Append("<dorlaBex>\r\n");
                    xml.Append("<dorlaBexSettings>\r\n");

                    // Settings come from the module's ModuleSettings hashtable. Each kept setting
                    // becomes an element named after its key, so every exported key must be a
                    // valid XML element name.
                    Hashtable settings = ModuleController.GetModule(moduleID, Null.NullInteger, true).ModuleSettings;
                    this.ModuleID = moduleID;
                    // Hashtable order decides the order of the setting elements. Import reads them
                    // back by name, so that order does not matter.
                    foreach (DictionaryEntry setting in settings)
                    {
                        string settingValue = Convert.ToString(setting.Value);
                        string settingKey = Convert.ToString(setting.Key);
                        switch (settingKey)
                        {
                            case "SenderAddress":
                                // A sender taken from a form item is not written as a setting. For
                                // example, "[FORMITEM]42" loses its 10-character prefix, giving
                                // 42, and the item with ID 42 later gets FormItemIsSenderAddress
                                // True.
                                if(settingValue.StartsWith("[FORMITEM]"))
                                {
                                    formItemidIsAddressSource = Convert.ToInt32(settingValue.Substring(10));
                                    continue;
                                }
                                // A [USERID] sender is left out of the export entirely, so the
                                // imported module has no SenderAddress from this source.
                                if (settingValue.StartsWith("[USERID]"))
                                {
                                    continue;
                                }
                                // Literal addresses and values such as [HOST] or [ADMIN] are
                                // written under their own key name.
                                xml.Append("<");
                                xml.Append(settingKey);
                                xml.Append("><![CDATA[");
                                // Wrapped in CDATA, as in the default case, so an address
                                // containing '<' or '&' stays well-formed.
                                xml.Append(settingValue);
                                xml.Append("]]></");
                                xml.Append(settingKey);
                                xml.Append(">\r\n");
                                continue;
                            // A redirect is only exported when no RedirectUrlType setting exists
                            // and the value begins with "http". Any other redirect is dropped.
                            case "RedirectUrl":
                                if (settings["RedirectUrlType"] == null && settingValue.StartsWith("http"))
                                {
                                    xml.Append("<");
                                    xml.Append(settingKey);
                                    xml.Append("><![CDATA[");
                                    xml.Append(settingValue);
                                    xml.Append("]]></");
                                    xml.Append(settingKey);
                                    xml.Append(">\r\n");
                                }
                                continue;
                            case "Theme":
                                // An empty theme writes nothing, and import then removes the Theme
                                // setting through its empty-value branch.
                                if (string.IsNullOrEmpty(settingValue))
                                {
                                    continue;
                                }
                                // The first place looked at is the module's own Themes folder.
                                // Example: a theme "Blue" is expected at
                                // DesktopModules\<folder>\Themes\Blue\Blue.css under the
                                // application path.
                                string themeFile = string.Format(
                                    "{0}DesktopModules\\{1}\\Themes\\{2}\\{2}.css",
                                    HttpContext.Current.Request.PhysicalApplicationPath,
                                    Configuration.DesktopModule.FolderName,
                                    settingValue
                                );

                                if (File.Exists(themeFile))
                                {
                                    xml.Append("<Theme>");
                                    xml.Append(settingValue);
                                    xml.Append("</Theme>\r\n");
                                    // For the three names listed here only the theme name is
                                    // exported. Any other theme found in the module folder also
                                    // carries its CSS text, so import can recreate the file.
                                    if (settingValue != "Default" && settingValue != "DNN_Feedback" && settingValue != "Fancy")
                                    {
                                        xml.Append("<ThemeFolder>Module</ThemeFolder>");
                                        xml.Append("<ThemeFile><![CDATA[");
                                        xml.Append(FileTools.File2String(themeFile));
                                        xml.Append("]]></ThemeFile>\r\n");
                                    }
                                }
                                else {
                                    // Otherwise the portal home directory is searched. A theme
                                    // found there is always exported with its CSS and marked as
                                    // ThemeFolder Portal. If neither file exists, no Theme element
                                    // is written at all.
                                    themeFile = string.Format(
                                        "{0}belverex\\dorlaBex\\Themes\\{1}\\{1}.css",
                                        ps.HomeDirectoryMapPath,
                                        settingValue
                                    );
                                    if (File.Exists(themeFile))
                                    {
                                        xml.Append("<Theme>");
                                        xml.Append(settingValue);
                                        xml.Append("</Theme>\r\n");
                                        xml.Append("<ThemeFolder>Portal</ThemeFolder>");
                                        xml.Append("<ThemeFile><![CDATA[");
                                        xml.Append(FileTools.File2String(themeFile));
                                        xml.Append("]]></ThemeFile>\r\n");
                                    }
                                }
                                continue;
                            // This value is expected to carry the same 10-character [FORMITEM]
                            // prefix. For example, "[FORMITEM]7" becomes 7, and the setting itself
                            // is replaced by the FormItemIsGroupByItem flag.
                            case "GroupOutputBy":
                                formItemidIsGroupByFormItem = Convert.ToInt32(settingValue.Substring(10));
                                continue;
                            // Same prefix handling as above. The ID found here sets
                            // FormItemIsRenderedAsHeadline on the matching item.
                            case "RenderAsHeadline":
                                formItemidIsRenderedAsHeadline = Convert.ToInt32(settingValue.Substring(10));
                                continue;
                            // Same prefix handling as above. The ID found here sets
                            // FormItemIsRAddedToDropDownList on the matching item.
                            case "AddToDropDownList":
                                formItemidIsAddedToDropDownList = Convert.ToInt32(settingValue.Substring(10));
                                continue;
                            // Never exported. On import, the absence of RedirectUrlType is what
                            // allows an http redirect to be kept.
                            case "RedirectUrlType":
                                continue;
                            default:
                                // Every other setting is exported verbatim in CDATA. On import, an
                                // empty value deletes the setting.
                                xml.Append("<");
                                xml.Append(settingKey);
                                xml.Append("><![CDATA[");
                                xml.Append(settingValue);
                                xml.Append("]]></");
                                xml.Append(settingKey);
                                xml.Append(">\r\n");
                                break;
                        }
                    }

                    xml.Append("</dorlaBexSettings>\r\n");

                    // The multilingual settings strings for this module are read from
                    // BabelFishController under a key formed from the module ID.
                    List<BabelFishInfo> bfis = BabelFishController.GetStrings(ps.PortalId, string.Format("belverex.Form.Settings.{0}", moduleID));
                    // When GetStrings returns null the dorlaBexMLSettings element is left out, and
                    // import skips that step.
                    if (bfis != null)
                    {
                        xml.Append("<dorlaBexMLSettings>\r\n");
                        foreach (BabelFishInfo bfi in bfis)
                        {
                            xml.Append("<BabelFish>\r\n");
                            xml.Append("<Locale>");
                            xml.Append(bfi.Locale);
                            xml.Append("</Locale>\r\n");
                            xml.Append("<Key>");
                            xml.Append(bfi.StringKey);
                            xml.Append("</Key>\r\n");
                            xml.Append("<Value><![CDATA[");
                            xml.Append(bfi.StringText);
                            xml.Append("]]></Value>\r\n");
                            xml.Append("</BabelFish>\r\n");
                        }
                        xml.Append("</dorlaBexMLSettings>\r\n");
                    }

                    xml.Append("<dorlaBexItems>\r\n");
                    // Each form item becomes one dorlaBexItem. Its ID is not exported, because
                    // import creates new items with new IDs.
                    foreach (FormItemInfo fii in fiis)
                    {
                        xml.Append("<dorlaBexItem>\r\n");
                        xml.Append("<FormItemType>");
                        // The numeric value of the enum is written. Import turns it back into a
                        // value by using number minus 1 as an index into Enum.GetValues.
                        xml.Append(Convert.ToInt32(fii.FormItemType));
                        xml.Append("</FormItemType>\r\n");
                        // A null column count becomes an empty element, which import treats as
                        // unset.
                        if(fii.FormItemRepeatColumns != null) {
                            xml.Append("<FormItemRepeatColumns>");
                            xml.Append(fii.FormItemRepeatColumns);
                            xml.Append("</FormItemRepeatColumns>\r\n");
                        }
                        else {
                            xml.Append("<FormItemRepeatColumns />\r\n");
                        }
                        xml.Append("<SortValue>");
                        xml.Append(fii.SortValue);
                        xml.Append("</SortValue>\r\n");
                        xml.Append("<FormItemRequired>");
                        // StringBuilder.Append(bool) writes "True" or "False", which
                        // Convert.ToBoolean reads back on import.
                        xml.Append(fii.FormItemRequired);
                        xml.Append("</FormItemRequired>\r\n");
                        if (fii.Width != null)
                        {
                            xml.Append("<Width>");
                            xml.Append(fii.Width);
                            xml.Append("</Width>\r\n");
                        }
                        else
                        {
                            xml.Append("<Width />\r\n");
                        }
                        if (fii.Height != null)
                        {
                            xml.Append("<Height>");
                            xml.Append(fii.Height);
                            xml.Append("</Height>\r\n");
                        }
                        else
                        {
                            xml.Append("<Height />\r\n");
                        }
                        // Both null and LinkTarget.None are written as an empty element, which
                        // import treats as no target.
                        if (fii.FormItemLinkTarget != null && (fii.FormItemLinkTarget != LinkTarget.None))
                        {
                            xml.Append("<FormItemLinkTarget>");
                            xml.Append(Convert.ToInt32(fii.FormItemLinkTarget));
                            xml.Append("</FormItemLinkTarget>\r\n");
                        }
                        else
                        {
                            xml.Append("<FormItemLinkTarget />\r\n");
                        }
                        // The expression is wrapped in CDATA, so regex characters such as '<' or
                        // '&' do not break the XML.
                        if (!string.IsNullOrEmpty(fii.ValidationExpression))
                        {
                            xml.Append("<ValidationExpression><![CDATA[");
                            xml.Append(fii.ValidationExpression);
                            xml.Append("]]></ValidationExpression>\r\n");
                        }
                        else
                        {
                            xml.Append("<ValidationExpression />\r\n");
                        }

                        // False is written as an empty element. Import's Boolean.TryParse fails on
                        // it and keeps the default.
                        if (fii.FormItemOther)
                        {
                            xml.Append("<FormItemOther>");
                            xml.Append(fii.FormItemOther);
                            xml.Append("</FormItemOther>\r\n");
                        }
                        else
                        {
                            xml.Append("<FormItemOther />");
                        }

                        xml.Append("<FormItemIsSenderAddress>");
                        // True only for the item whose ID matched the [FORMITEM] sender above.
                        // These four flags replace the ID-based settings, so the references
                        // survive the new IDs that import assigns.
                        xml.Append(fii.FormItemID == formItemidIsAddressSource);
                        xml.Append("</FormItemIsSenderAddress>");

                        xml.Append("<FormItemIsGroupByItem>");
                        xml.Append(fii.FormItemID == formItemidIsGroupByFormItem);
                        xml.Append("</FormItemIsGroupByItem>");

                        xml.Append("<FormItemIsRenderedAsHeadline>");
                        xml.Append(fii.FormItemID == formItemidIsRenderedAsHeadline);
                        xml.Append("</FormItemIsRenderedAsHeadline>");

                        xml.Append("<FormItemIsRAddedToDropDownList>");
                        xml.Append(fii.FormItemID == formItemidIsAddedToDropDownList);
                        xml.Append("</FormItemIsRAddedToDropDownList>");

                        // ps was assigned at the start of this branch, so the per-item strings are
                        // always exported here.
                        if (ps != null)
                        {
                            // Per-item strings are read under a key built from the item ID, with
                            // false as the third argument. Only entries with text are written, but
                            // the Aquarium element is always present.
                            bfis = BabelFishController.GetStrings(ps.PortalId, string.Format("belverex.Form.FormItem.{0}", fii.FormItemID), false);
                            xml.Append("<Aquarium>\r\n");
                            foreach (BabelFishInfo bfi in bfis)
                            {
                                if (!string.IsNullOrEmpty(bfi.StringText))
                                {
                                    xml.Append("<BabelFish>\r\n");
                                    xml.Append("<Locale>");
                                    xml.Append(bfi.Locale);
                                    xml.Append("</Locale>\r\n");
                                    xml.Append("<Key>");
                                    xml.Append(bfi.StringKey);
                                    xml.Append("</Key>\r\n");
                                    xml.Append("<Value><![CDATA[");
                                    xml.Append(bfi.StringText);
                                    xml.Append("]]></Value>\r\n");
                                    xml.Append("</BabelFish>\r\n");
                                }
                            }
                            xml.Append("</Aquarium>\r\n");
                        }

                        xml.Append("</dorlaBexItem>\r\n");
                    }
                    xml.Append("</dorlaBexItems>\r\n");

                    // The submissions element is written only when the module has at least one
                    // submission.
                    if (fsis.Count > 0)
                    {
                        xml.Append("<dorlaBexSubmissions>\r\n");
                        foreach (FormSubmissionInfo fsi in fsis)
                        {
                            xml.Append("<dorlaBexSubmission>\r\n");
                            xml.Append("<FormSubmissionDate>");
                            // ToBinary writes the DateTime as a long that keeps its Kind. Import
                            // turns it back with DateTime.FromBinary for every version except
                            // "01.00.00".
                            xml.Append(fsi.FormSubmissionDate.ToBinary());
                            xml.Append("</FormSubmissionDate>\r\n");
                            xml.Append("<FormSubmission>");
                            // The stored submission XML is appended raw rather than in CDATA, so
                            // it becomes child markup of this element. Import later keeps the
                            // OuterXml of FormSubmission, wrapper included.
                            xml.Append(fsi.FormSubmission);
                            xml.Append("</FormSubmission>\r\n");
                            xml.Append("<FormSubmissionApproved>");
                            xml.Append(fsi.FormSubmissionApproved);
                            xml.Append("</FormSubmissionApproved>\r\n");
                            // A missing IP address or locale gives an empty element, which import
                            // reads back as an empty string.
                            if (!string.IsNullOrEmpty(fsi.FormSubmissionIPAddress))
                            {
                                xml.Append("<FormSubmissionIPAddress>");
                                xml.Append(fsi.FormSubmissionIPAddress);
                                xml.Append("</FormSubmissionIPAddress>\r\n");
                            }
                            else
                            {
                                xml.Append("<FormSubmissionIPAddress />\r\n");
                            }
                            if (!string.IsNullOrEmpty(fsi.FormSubmissionLocale))
                            {
                                xml.Append("<FormSubmissionLocale>");
                                xml.Append(fsi.FormSubmissionLocale);
                                xml.Append("</FormSubmissionLocale>\r\n");
                            }
                            else
                            {
                                xml.Append("<FormSubmissionLocale />\r\n");
                            }

                            if (ps != null)
                            {
                                // The stored XML is parsed back into form items so the file upload
                                // entries of this submission can be found.
                                List<FormItemInfo> items = fsi.GetSubmissionFromXml(fsi.FormSubmission);
                                string file = string.Empty;
                                // The buffer is cleared once per submission, so its Files
                                // element holds exactly the existing uploads of this submission.
                                if(sbFiles.Length > 0)
                                    sbFiles.Remove(0, sbFiles.Length);
                                // Each file upload item with a selected value names a file in the
                                // module's upload folder under the portal home directory.
                                foreach (FormItemInfo item in items)
                                {
                                    if (item.FormItemType == FormItemType.FileUpload && !string.IsNullOrEmpty(item.FormItemSelectedValue))
                                    {
                                        // A separator is inserted only when the home path lacks a
                                        // trailing backslash. For example, "...\Portals\0\" is
                                        // used as it is, while "...\Portals\0" gets one added.
                                        file = string.Format(
                                            "{0}{1}belverex\\dorlaBex\\{2}\\{3}\\{4}", 
                                            ps.HomeDirectoryMapPath, 
                                            ps.HomeDirectoryMapPath.EndsWith("\\") ? string.Empty : "\\",
                                            Base.UPLOAD_FOLDER,
                                            moduleID,
                                            item.FormItemSelectedValue
                                        );

                                        // An upload whose file no longer exists is skipped, so the
                                        // submission is exported without it.
                                        if (File.Exists(file))
                                        {
                                            sbFiles.Append("<File>\r\n<FileName><![CDATA[");
                                            sbFiles.Append(item.FormItemSelectedValue);
                                            sbFiles.Append("]]></FileName>\r\n");
                                            sbFiles.Append("<Content><![CDATA[");
                                            // The file is embedded as text read through
                                            // FileTools.File2String. Import writes it back with
                                            // FileTools.String2File under the name given in
                                            // FileName.
                                            sbFiles.Append(FileTools.File2String(file));
                                            sbFiles.Append("]]></Content>\r\n");
                                            sbFiles.Append("</File>\r\n");
                                        }
                                    }
                                }

                                // A Files element is written only when at least one upload file
                                // was found for this submission.
                                if (sbFiles.Length > 0)
                                {
                                    xml.Append("<Files>");
                                    xml.Append(sbFiles);
                                    xml.Append("</Files>\r\n");
                                }
                            }

                            xml.Append("</dorlaBexSubmission>\r\n");
                        }
                        xml.Append("</dorlaBexSubmissions>\r\n");
                    }
                    xml.Append("</dorlaBex>\r\n");
                }
                // When the module has no form items, this is still the empty string.
                return xml.ToString();
            }
            // Without an HttpContext nothing is exported.
            return String.Empty;
        }

        /// <summary>
        /// import a belverex Form
        /// </summary>
        /// <param name="moduleID">moduleid</param>
        /// <param name="content">dorlabex xmlstructure</param>
        /// <param name="version">version of export format</param>
        /// <param name="userID">user id</param>
        public void ImportModule(int moduleID, string content, string version, int userID)
        {
            // The version must have at least three dot-separated numeric parts, such as
            // "02.03.00". Otherwise Split, the index access or Convert.ToInt32 throws here, before
            // the try block, and the exception reaches the caller.
            string[] versionParts = version.Split('.');
            int ver1 = Convert.ToInt32(versionParts[0]);
            int ver2 = Convert.ToInt32(versionParts[1]);
            int ver3 = Convert.ToInt32(versionParts[2]);

            FormItemController fic = new FormItemController();

            ModuleController mc = new ModuleController();
            // Collects each setting element by name. It is filled either here or inside
            // ImportLegacy, never both.
            Hashtable settings = new Hashtable();
            PortalSettings ps = PortalController.Instance.GetCurrentPortalSettings();
            HttpContext context = HttpContext.Current;

            // GetContent returns the "dorlaBex" node of the content. When it is null, or when
            // there is no HttpContext, the whole import does nothing and reports nothing.
            XmlNode node = DotNetNuke.Common.Globals.GetContent(content, "dorlaBex");
            // ModuleID on the base class is set before any item or submission is written.
            this.ModuleID = moduleID;

            // Any exception below is logged and swallowed. Settings, items or submissions already
            // written before it stay in place.
            try
            {

                if (context != null && node != null)
                {
                    XmlNode n = node.SelectSingleNode("dorlaBexSettings");
                    XmlNode mln = node.SelectSingleNode("dorlaBexMLSettings");
                    XmlNode i = node.SelectSingleNode("dorlaBexItems");
                    XmlNode fis = node.SelectSingleNode("dorlaBexSubmissions");

                    // Major version 1 goes to ImportLegacy, which also imports the submissions.
                    // Every other major version is handled in the else branch.
                    if (ver1 == 1)
                    {
                        ImportLegacy(moduleID, mc, ps, fic, version, settings, n, i, fis);
                    }
                    else
                    {
                        if (n != null)
                        {
                            // Hashtable.Add throws on a repeated element name. The outer catch
                            // then ends the import.
                            foreach (XmlNode child in n)
                            {
                                settings.Add(child.Name, (string.IsNullOrEmpty(child.InnerText)) ? string.Empty : child.InnerText);
                            }

                            // The hashtable is enumerated in no fixed order. The Theme case
                            // therefore reads ThemeFolder and ThemeFile by lookup rather than
                            // relying on their position.
                            foreach (DictionaryEntry setting in settings)
                            {
                                string settingKey = Convert.ToString(setting.Key);
                                string settingValue = Convert.ToString(setting.Value);
                                switch (settingKey)
                                {
                                    // Same rule as export: an http redirect with no
                                    // RedirectUrlType is stored. Otherwise the setting is removed
                                    // from the module.
                                    case "RedirectURL":
                                        if (string.IsNullOrEmpty(Convert.ToString(settings["RedirectUrlType"])) && settingValue.StartsWith("http"))
                                        {
                                            mc.UpdateModuleSetting(moduleID, settingKey, settingValue);
                                        }
                                        else
                                        {
                                            mc.DeleteModuleSetting(moduleID, settingKey);
                                        }
                                        break;
                                    case "SenderAddress":
                                        // [HOST], [ADMIN] and literal addresses are restored
                                        // directly. A [FORMITEM] sender is not exported as a
                                        // setting but as the item flag read below, and [USERID]
                                        // is deleted here.
                                        if (!string.IsNullOrEmpty(settingValue) && !settingValue.StartsWith("[USERID]") && !settingValue.StartsWith("[FORMITEM]"))
                                        {
                                            mc.UpdateModuleSetting(moduleID, settingKey, settingValue);
                                        }
                                        else
                                        {
                                            mc.DeleteModuleSetting(moduleID, settingKey);
                                        }
                                        break;
                                    // An empty theme value goes to the else branch and deletes the
                                    // module's Theme setting.
                                    case "Theme":
                                        if (!string.IsNullOrEmpty(settingValue))
                                        {
                                            try
                                            {
                                                // ThemeFolder Portal means export found the CSS in
                                                // the portal home directory, so it is recreated
                                                // there.
                                                if (Convert.ToString(settings["ThemeFolder"]) == "Portal")
                                                {
                                                    string portalThemesRoot = string.Format(
                                                        "{0}{1}belverex\\dorlaBex\\Themes",
                                                        ps.HomeDirectoryMapPath,
                                                        ps.HomeDirectoryMapPath.EndsWith("\\") ? string.Empty : "\\"
                                                    );
                                                    string portalThemeFile = string.Format(
                                                        "{0}\\{1}\\{1}.css",
                                                        portalThemesRoot,
                                                        settingValue
                                                    );
                                                    // The theme name is part of the path. A name such as
                                                    // "..\x" resolves outside the Themes root, and then
                                                    // break skips both the file write and the setting
                                                    // update.
                                                    if (!IsInsideFolder(portalThemesRoot, portalThemeFile))
                                                    {
                                                        break;
                                                    }
                                                    // Helpers.CheckFolder is called for the theme's
                                                    // folder before the CSS text is written into it.
                                                    Helpers.CheckFolder(
                                                        ps.PortalId,
                                                        string.Format("belverex/dorlaBex/Themes/{0}", settingValue),
                                                        true
                                                    );
                                                    FileTools.String2File(
                                                        Convert.ToString(settings["ThemeFile"]),
                                                        portalThemeFile
                                                    );
                                                }
                                                else if (settingValue != "Default" && settingValue != "DNN_Feedback" && settingValue != "Fancy" && settingValue != "Disabled")
                                                {
                                                    string themesRoot = string.Format(
                                                        "{0}DesktopModules\\{1}\\Themes",
                                                        HttpContext.Current.Request.PhysicalApplicationPath,
                                                        Configuration.DesktopModule.FolderName
                                                    );
                                                    string themeDir = string.Format(
                                                        "{0}\\{1}",
                                                        themesRoot,
                                                        settingValue
                                                    );
                                                    string moduleThemeFile = string.Format(
                                                        "{0}{1}{2}.css",
                                                        themeDir,
                                                        themeDir.EndsWith("\\") ? string.Empty : "\\",
                                                        settingValue
                                                    );
                                                    // Both the folder and the file path must stay under
                                                    // the Themes root. Otherwise neither is created and
                                                    // the setting is not changed.
                                                    if (!IsInsideFolder(themesRoot, themeDir) || !IsInsideFolder(themesRoot, moduleThemeFile))
                                                    {
                                                        break;
                                                    }
                                                    // The folder is created before String2File writes
                                                    // the CSS into it.
                                                    if (!Directory.Exists(themeDir))
                                                    {
                                                        // create the folder...
                                                        Directory.CreateDirectory(themeDir);
                                                    }
                                                    FileTools.String2File(
                                                        Convert.ToString(settings["ThemeFile"]),
                                                        moduleThemeFile
                                                    );
                                                }
                                                // The setting is updated only after the CSS was
                                                // written. If the write throws, the inner catch logs
                                                // it, the setting keeps its old value and the loop
                                                // goes on.
                                                mc.UpdateModuleSetting(moduleID, settingKey, settingValue);
                                            }
                                            catch (Exception exc)
                                            {
                                                Exceptions.LogException(exc);
                                            }
                                        }
                                        else
                                        {
                                            mc.DeleteModuleSetting(moduleID, settingKey);
                                        }
                                        break;
                                    // These three keys are never stored as module settings.
                                    // ThemeFolder and ThemeFile are used only by the Theme case.
                                    case "RedirectURLType":
                                        break;
                                    case "ThemeFolder":
                                        break;
                                    case "ThemeFile":
                                        break;
                                    default:
                                        // Empty values delete the module setting, so imported
                                        // content can clear settings that the target module had
                                        // before.
                                        if (!string.IsNullOrEmpty(settingValue))
                                        {
                                            mc.UpdateModuleSetting(moduleID, settingKey, settingValue);
                                        }
                                        else
                                        {
                                            mc.DeleteModuleSetting(moduleID, settingKey);
                                        }
                                        break;
                                }
                            }
                        }

                        if (mln != null)
                        {
                            // Only strings whose locale appears in the dictionary from
                            // GetLocales(Null.NullInteger) are added. Strings for other locales
                            // are silently skipped.
                            Dictionary<string, Locale> portalLocales = this.LocaleController.GetLocales(Null.NullInteger);
                            foreach (XmlNode bf in mln.ChildNodes)
                            {
                                if (portalLocales.ContainsKey(bf["Locale"].InnerText))
                                {
                                    this.BabelFishController.Add(
                                    ps.PortalId,
                                    bf["Locale"].InnerText,
                                    string.Format("belverex.Form.Settings.{0}", moduleID),
                                    bf["Key"].InnerText,
                                    bf["Value"].InnerText
                                    );
                                }
                            }
                        }
                        if (i != null)
                        {
                            // Every child node of dorlaBexItems is read as an item, in document
                            // order.
                            foreach (XmlNode item in i)
                            {
                                FormItemInfo fii = new FormItemInfo();
                                fii.ModuleID = moduleID;
                                // GetValues returns the enum values sorted by value, and the
                                // exported number minus 1 is the index. For example, "3" gives
                                // index 2, which is the third value. A number outside the range
                                // throws and ends the import through the outer catch.
                                fii.FormItemType = (FormItemType)Enum.
                                                GetValues(typeof(FormItemType)).
                                                GetValue(Convert.ToInt32(item["FormItemType"].InnerText) - 1);
                                // An empty text or "0" leaves the column count unset rather than
                                // storing zero.
                                if (!string.IsNullOrEmpty(item["FormItemRepeatColumns"].InnerText) && item["FormItemRepeatColumns"].InnerText != "0")
                                {
                                    fii.FormItemRepeatColumns = Convert.ToInt32(item["FormItemRepeatColumns"].InnerText);
                                }
                                // SortValue and FormItemRequired are read without a null check, so
                                // a missing element throws and ends the import.
                                fii.SortValue = Convert.ToInt32(item["SortValue"].InnerText);
                                fii.FormItemRequired = Convert.ToBoolean(item["FormItemRequired"].InnerText);
                                // Width and Height follow the same rule: an empty text or "0"
                                // leaves the value unset.
                                if (!string.IsNullOrEmpty(item["Width"].InnerText) && item["Width"].InnerText != "0")
                                {
                                    fii.Width = Convert.ToInt32(item["Width"].InnerText);
                                }
                                if (!string.IsNullOrEmpty(item["Height"].InnerText) && item["Height"].InnerText != "0")
                                {
                                    fii.Height = Convert.ToInt32(item["Height"].InnerText);
                                }
                                // ExportModule writes an empty element for None, which, like
                                // "0", leaves the target unset. ImportLegacy also tests for empty.
                                if (item["FormItemLinkTarget"] != null && !string.IsNullOrEmpty(item["FormItemLinkTarget"].InnerText) && item["FormItemLinkTarget"].InnerText != "0")
                                {
                                    fii.FormItemLinkTarget = (LinkTarget)Enum.
                                        GetValues(typeof(LinkTarget)).
                                        GetValue(Convert.ToInt32(item["FormItemLinkTarget"].InnerText) - 1);
                                }
                                // An empty expression leaves the property at its default.
                                if (item["ValidationExpression"] != null && !string.IsNullOrEmpty(item["ValidationExpression"].InnerText))
                                {
                                    fii.ValidationExpression = item["ValidationExpression"].InnerText;
                                }
                                // The empty element that export writes for false fails TryParse,
                                // so the property keeps its default.
                                if (item["FormItemOther"] != null && Boolean.TryParse(item["FormItemOther"].InnerText, out bool formItemOther))
                                {
                                    fii.FormItemOther = formItemOther;
                                }

                                // Keys are the string key, a dot and the locale, for example
                                // "FormItemLabel.en-US". Dictionary.Add throws if the same key and
                                // locale pair appears twice.
                                Dictionary<string, string> localeStrings = new Dictionary<string, string>();
                                var aquarium = item.SelectSingleNode("Aquarium");
                                if (aquarium != null)
                                {
                                    // Each value passes through InputFilter with NoMarkup before
                                    // it is handed to FormItemController.Add.
                                    foreach (XmlNode bf in aquarium.SelectNodes("BabelFish"))
                                    {
                                        localeStrings.Add(bf["Key"].InnerText + "." + bf["Locale"].InnerText, this.PortalSecurity.InputFilter(bf["Value"].InnerText, DotNetNuke.Security.PortalSecurity.FilterFlag.NoMarkup));
                                    }
                                }

                                // Items get new IDs on import. The SenderAddress, GroupOutputBy,
                                // RenderAsHeadline and AddToDropDownList settings are rewritten to
                                // "[FORMITEM]<newID>" from the per-item flags, which remap the
                                // original IDs.
                                int newItemID = fic.Add(fii, localeStrings);
                                // If more than one item carries the same flag, the last one
                                // imported wins, because each match overwrites the setting.
                                if (item["FormItemIsSenderAddress"] != null && Boolean.TryParse(item["FormItemIsSenderAddress"].InnerText, out bool isSenderAddress))
                                {
                                    if (isSenderAddress)
                                        mc.UpdateModuleSetting(moduleID, "SenderAddress", string.Format("[FORMITEM]{0}", newItemID));
                                }
                                if (item["FormItemIsGroupByItem"] != null && Boolean.TryParse(item["FormItemIsGroupByItem"].InnerText, out bool isGroupByItem))
                                {
                                    if (isGroupByItem)
                                        mc.UpdateModuleSetting(moduleID, "GroupOutputBy", string.Format("[FORMITEM]{0}", newItemID));
                                }
                                if (item["FormItemIsRenderedAsHeadline"] != null && Boolean.TryParse(item["FormItemIsRenderedAsHeadline"].InnerText, out bool isRenderedAsHeadline))
                                {
                                    if (isRenderedAsHeadline)
                                        mc.UpdateModuleSetting(moduleID, "RenderAsHeadline", string.Format("[FORMITEM]{0}", newItemID));
                                }
                                if (item["FormItemIsRAddedToDropDownList"] != null && Boolean.TryParse(item["FormItemIsRAddedToDropDownList"].InnerText, out bool isAddedToDropDownList))
                                {
                                    if (isAddedToDropDownList)
                                        mc.UpdateModuleSetting(moduleID, "AddToDropDownList", string.Format("[FORMITEM]{0}", newItemID));
                                }
                            }
                        }

                        // Submissions are imported only after all items exist. The version string
                        // is passed on so ImportSubmissions can pick its element names.
                        ImportSubmissions(moduleID, version, fis, ps);
                    }
                }
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
            }
        }

        /// <summary>
        /// import "legacy" data (version 1.00.00)
        /// </summary>
        /// <param name="moduleID"></param>
        /// <param name="mc"></param>
        /// <param name="ps"></param>
        /// <param name="fic"></param>
        /// <param name="version"></param>
        /// <param name="settings"></param>
        /// <param name="dorlaBexSettings"></param>
        /// <param name="dorlaBexItems"></param>
        /// <param name="dorlaBexSubmissions"></param>
        private void ImportLegacy(int moduleID, ModuleController mc, PortalSettings ps, FormItemController fic, string version, Hashtable settings, XmlNode dorlaBexSettings, XmlNode dorlaBexItems, XmlNode dorlaBexSubmissions)
        {
            // Legacy content refers to items by label, not ID, so these settings are held here
            // until the items exist and their new IDs can be looked up.
            Dictionary<string, string> settingsToUpdate = new Dictionary<string, string>();
            if (dorlaBexSettings != null)
            {
                foreach (XmlNode child in dorlaBexSettings)
                {
                    // The caller's settings hashtable is filled here. A repeated element name
                    // makes Add throw.
                    settings.Add(child.Name, (String.IsNullOrEmpty(child.InnerText)) ? string.Empty : child.InnerText);
                }

                foreach (DictionaryEntry setting in settings)
                {
                    string settingKey = Convert.ToString(setting.Key);
                    string settingValue = Convert.ToString(setting.Value);
                    switch (settingKey)
                    {
                        // Same redirect rule as the newer import path.
                        case "RedirectURL":
                            if (string.IsNullOrEmpty(Convert.ToString(settings["RedirectUrlType"])) && settingValue.StartsWith("http"))
                            {
                                mc.UpdateModuleSetting(moduleID, settingKey, settingValue);
                            }
                            else
                            {
                                mc.DeleteModuleSetting(moduleID, settingKey);
                            }
                            break;
                        // These three values hold an item label. They are resolved in the loop
                        // after the items have been added.
                        case "AddToDropDownList":
                            settingsToUpdate.Add("AddToDropDownList", settingValue);
                            break;
                        case "GroupOutputBy":
                            settingsToUpdate.Add("GroupOutputBy", settingValue);
                            break;
                        case "RenderAsHeadline":
                            settingsToUpdate.Add("RenderAsHeadline", settingValue);
                            break;
                        case "SenderAddress":
                            // In this branch, the inner test tells the empty value (delete) from
                            // [HOST] and [ADMIN] (store). A sender of the form [FORMITEM] is
                            // deferred and resolved by the label after [FORMITEM] in the loop
                            // below. Any other literal is ignored.
                            if (settingValue == "[HOST]" || settingValue == "[ADMIN]" || string.IsNullOrEmpty(settingValue))
                            {
                                if (string.IsNullOrEmpty(Convert.ToString(setting.Value)))
                                {
                                    mc.DeleteModuleSetting(moduleID, settingKey);
                                }
                                else
                                {
                                    mc.UpdateModuleSetting(moduleID, settingKey, settingValue);
                                }
                            }
                            else if (settingValue.StartsWith("[FORMITEM]"))
                            {
                                // The full "[FORMITEM]label" value is kept. The loop below strips
                                // the 10-character prefix before comparing it with labels.
                                settingsToUpdate.Add("SenderAddress", settingValue);
                            }
                            break;
                        // In legacy content the subject is a plain setting. It is stored as a
                        // multilingual string for the portal's default language instead of as a
                        // module setting.
                        case "Subject":
                            BabelFishController.Add(
                                ps.PortalId,
                                ps.DefaultLanguage,
                                string.Format("belverex.Form.Settings.{0}", moduleID),
                                settingKey,
                                settingValue
                            );
                            break;
                        // continue and break have the same effect at this point. The key is not
                        // stored.
                        case "RedirectURLType":
                            continue;
                        default:
                            // Any other legacy setting is stored, or deleted when empty, just as
                            // in the newer path.
                            if (!string.IsNullOrEmpty(Convert.ToString(setting.Value)))
                            {
                                mc.UpdateModuleSetting(moduleID, settingKey, settingValue);
                            }
                            else
                            {
                                mc.DeleteModuleSetting(moduleID, settingKey);
                            }
                            break;
                    }
                }
            }

            if (dorlaBexItems != null)
            {
                // Only children named dorlaBexItem are read, unlike the newer path, which reads
                // every child node.
                foreach (XmlNode item in dorlaBexItems.SelectNodes("dorlaBexItem"))
                {
                    FormItemInfo fii = new FormItemInfo();
                    Dictionary<string, string> localeStrings = new Dictionary<string, string>();

                    fii.ModuleID = moduleID;
                    // The same value-minus-1 mapping from the number to the enum is used as in
                    // ImportModule.
                    fii.FormItemType = (FormItemType)Enum.
                                                    GetValues(typeof(FormItemType)).
                                                    GetValue(Convert.ToInt32(item["FormItemType"].InnerText) - 1);
                    
                    // Unlike the newer path, "0" is not treated as unset here; only an empty text
                    // is.
                    if (!string.IsNullOrEmpty(item["FormItemRepeatColumns"].InnerText))
                    {
                        fii.FormItemRepeatColumns = Convert.ToInt32(item["FormItemRepeatColumns"].InnerText);
                    }
                    // Legacy items carry label, value and selected value as plain elements. They
                    // are set on the item and also added as default-language strings below.
                    fii.FormItemLabel = item["FormItemLabel"].InnerText;
                    fii.FormItemValue = item["FormItemValue"].InnerText;
                    fii.FormItemSelectedValue = item["FormItemSelectedValue"].InnerText;
                    fii.SortValue = Convert.ToInt32(item["SortValue"].InnerText);
                    // Legacy content names this element Required rather than FormItemRequired.
                    fii.FormItemRequired = Convert.ToBoolean(item["Required"].InnerText);

                    if (!string.IsNullOrEmpty(item["Width"].InnerText))
                    {
                        fii.Width = Convert.ToInt32(item["Width"].InnerText);
                    }
                    if (!string.IsNullOrEmpty(item["Height"].InnerText))
                    {
                        fii.Height = Convert.ToInt32(item["Height"].InnerText);
                    }

                    // Keys are formed from the field name and the default language. For example,
                    // with a default language of en-US this gives "FormItemLabel.en-US".
                    localeStrings.Add(
                        string.Format("FormItemLabel.{0}", ps.DefaultLanguage),
                        item["FormItemLabel"].InnerText
                    );
                    localeStrings.Add(
                        string.Format("FormItemValue.{0}", ps.DefaultLanguage),
                        item["FormItemValue"].InnerText
                    );
                    localeStrings.Add(
                        string.Format("FormItemSelectedValue.{0}", ps.DefaultLanguage),
                        item["FormItemSelectedValue"].InnerText
                    );

                    // Handled like the newer path: a missing element, an empty text or "0" leaves
                    // the target unset.
                    if (item["FormItemLinkTarget"] != null && !string.IsNullOrEmpty(item["FormItemLinkTarget"].InnerText) && item["FormItemLinkTarget"].InnerText != "0")
                    {
                        fii.FormItemLinkTarget = (LinkTarget)Enum.
                            GetValues(typeof(LinkTarget)).
                            GetValue(Convert.ToInt32(item["FormItemLinkTarget"].InnerText) - 1);
                    }
                    // Help text is added only when present and not empty.
                    if (item["FormItemHelpText"] != null && !string.IsNullOrEmpty(item["FormItemHelpText"].InnerText))
                    {
                        localeStrings.Add(
                            string.Format("FormItemHelpText.{0}", ps.DefaultLanguage),
                            item["FormItemHelpText"].InnerText
                        );
                    }

                    // The new ID is not kept. The loop below finds items again by label.
                    fic.Add(fii, localeStrings);
                }
            }
            // GetAll returns every item of the module, including items that existed before this
            // import. Any of them whose label matches is also rewritten.
            List<FormItemInfo> lstInfo = fic.GetAll(moduleID);

            {
                foreach (FormItemInfo item in lstInfo)
                {
                    // Each match overwrites the setting with the matching item's ID. When several
                    // items share a label, the last one in the list wins.
                    if (settingsToUpdate.TryGetValue("AddToDropDownList", out string settingValue) && settingValue == item.FormItemLabel)
                    {
                        mc.UpdateModuleSetting(moduleID, "AddToDropDownList", string.Format("[FORMITEM]{0}", item.FormItemID));
                    }

                    if (settingsToUpdate.TryGetValue("GroupOutputBy", out settingValue) && settingValue == item.FormItemLabel)
                    {
                        mc.UpdateModuleSetting(moduleID, "GroupOutputBy", string.Format("[FORMITEM]{0}", item.FormItemID));
                    }

                    if (settingsToUpdate.TryGetValue("RenderAsHeadline", out settingValue) && settingValue == item.FormItemLabel)
                    {
                        mc.UpdateModuleSetting(moduleID, "RenderAsHeadline", string.Format("[FORMITEM]{0}", item.FormItemID));
                    }

                    // Substring(10) removes the "[FORMITEM]" prefix. For example,
                    // "[FORMITEM]E-Mail" is compared as "E-Mail".
                    if (settingsToUpdate.TryGetValue("SenderAddress", out settingValue) && settingValue.Substring(10) == item.FormItemLabel)
                    {
                        mc.UpdateModuleSetting(moduleID, "SenderAddress", string.Format("[FORMITEM]{0}", item.FormItemID));
                    }
                }

                // Legacy submissions are imported after the item settings have been remapped.
                ImportSubmissions(moduleID, version, dorlaBexSubmissions, ps);
            }
        }

        /// <summary>
        /// import submissions
        /// </summary>
        /// <param name="moduleID"></param>
        /// <param name="version"></param>
        /// <param name="dorlaBexSubmissions"></param>
        /// <param name="ps"></param>
        private void ImportSubmissions(int moduleID, string version, XmlNode dorlaBexSubmissions, PortalSettings ps)
        {
            // The same version parsing as in ImportModule. Only the first two parts decide
            // anything below.
            string[] versionParts = version.Split('.');
            int ver1 = Convert.ToInt32(versionParts[0]);
            int ver2 = Convert.ToInt32(versionParts[1]);
            int ver3 = Convert.ToInt32(versionParts[2]);

            if (dorlaBexSubmissions != null)
            {
                // Only children named dorlaBexSubmission are imported. Each one becomes a new row
                // through Add.
                XmlNodeList xnl = dorlaBexSubmissions.SelectNodes("dorlaBexSubmission");
                foreach (XmlNode item in xnl)
                {
                    FormSubmissionInfo fsi = new FormSubmissionInfo();
                    fsi.ModuleID = moduleID;
                    // && binds tighter than ||, so this means major version 1, or 2 with a minor
                    // below 3. For example, "02.02.00" reads the lowercase element name and
                    // "02.03.00" the capitalised one. OuterXml keeps the wrapper element.
                    if (ver1 == 1 || ver1 == 2 && ver2 < 3)
                    {
                        // submission
                        fsi.FormSubmission = item["formSubmission"].OuterXml;
                    }
                    else
                    {
                        // submission
                        fsi.FormSubmission = item["FormSubmission"].OuterXml;
                    }

                    // Only the exact string "01.00.00" uses text dates. A date that fails to parse
                    // is logged and replaced by DateTime.MinValue, so the submission is still
                    // imported.
                    if (version == "01.00.00")
                    {
                        // submission date
                        try
                        {
                            fsi.FormSubmissionDate = Convert.ToDateTime(item["FormSubmissionDate"].InnerText);
                        }
                        catch (Exception exc)
                        {
                            Exceptions.LogException(exc);
                            fsi.FormSubmissionDate = DateTime.MinValue;
                        }
                    }
                    else
                    {
                        // Later formats hold a ToBinary long. A non-numeric text throws and ends
                        // the import. FormSubmissionApproved and FormSubmissionIPAddress below are
                        // read without null checks.
                        fsi.FormSubmissionDate = DateTime.FromBinary(Convert.ToInt64(item["FormSubmissionDate"].InnerText));
                    }

                    // approved
                    fsi.FormSubmissionApproved = Convert.ToBoolean(item["FormSubmissionApproved"].InnerText);

                    // sender IP
                    fsi.FormSubmissionIPAddress = item["FormSubmissionIPAddress"].InnerText;

                    // The locale element is read only for major versions above 1. Older content
                    // leaves it unset.
                    if (ver1 > 1)
                    {
                        // sender Locale
                        fsi.FormSubmissionLocale = item["FormSubmissionLocale"].InnerText;
                    }

                    // Without portal settings no files are restored, but the submission row is
                    // still added.
                    if (ps != null)
                    {
                        // Helpers.CheckFolder is called for the module's upload folder once per
                        // submission, before any file of that submission is written.
                        Helpers.CheckFolder(
                            ps.PortalId,
                            string.Format("belverex/dorlaBex/{0}/{1}", Base.UPLOAD_FOLDER, moduleID),
                            true
                        );
                        XmlNode files = item.SelectSingleNode("Files");
                        if (files != null)
                        {
                            string fileFolder = string.Format(
                                "{0}{1}belverex\\dorlaBex\\{2}\\{3}",
                                ps.HomeDirectoryMapPath,
                                ps.HomeDirectoryMapPath.EndsWith("\\") ? string.Empty : "\\",
                                Base.UPLOAD_FOLDER,
                                moduleID
                            );
                            foreach (XmlNode file in files.SelectNodes("File"))
                            {
                                string fileName = string.Empty;
                                string fileContent = string.Empty;
                                // In older formats each File element is the content itself. It is
                                // named after the first file upload item of the submission, or
                                // after a new GUID with .txt when none has a value. In that case
                                // every file of the submission gets that same name.
                                if (ver1 == 1 || ver1 == 2 && ver2 < 3)
                                {
                                    fileContent = file.InnerText;
                                    List<FormItemInfo> s = fsi.GetSubmissionFromXml();
                                    foreach (FormItemInfo fii in s)
                                    {
                                        if (fii.FormItemType == FormItemType.FileUpload)
                                        {
                                            fileName = fii.FormItemSelectedValue;
                                            break;
                                        }
                                    }
                                    if (string.IsNullOrEmpty(fileName))
                                    {
                                        fileName = $"{Guid.NewGuid()}.txt";
                                    }
                                }
                                else
                                {
                                    // Newer formats carry FileName and Content as child elements,
                                    // as ExportModule writes them.
                                    fileContent = file["Content"].InnerText;
                                    fileName = file["FileName"].InnerText;
                                }
                                string targetPath = $"{fileFolder}\\{fileName}";
                                // A file name such as "..\a.txt" resolves outside the upload
                                // folder. It is skipped without writing anything, but the
                                // submission is still added.
                                if (!IsInsideFolder(fileFolder, targetPath))
                                {
                                    continue;
                                }
                                FileTools.String2File(fileContent, targetPath);
                            }
                        }
                    }

                    // The row is added after its files are written, through the overload that does
                    // not send an ID.
                    this.Add(fsi);
                }
            }
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Upgrade
        /// <summary>
        /// upgrade Module
        /// </summary>
        public string UpgradeModule(string version)
        {
            // The version is parsed like the import versions and needs at least three numeric
            // parts, or the parsing throws.
            string[] versionParts = version.Split('.');
            int ver1 = Convert.ToInt32(versionParts[0]);
            int ver2 = Convert.ToInt32(versionParts[1]);
            int ver3 = Convert.ToInt32(versionParts[2]);
            ArrayList portals;
            ArrayList modules;

            // Only an exact 2.3.0, with zero padding allowed as in "02.03.00", moves files. Any
            // other version only returns the message below.
            if (ver1 == 2 && ver2 == 3 && ver3 == 0)
            {
                // upgrade ReceivedFiles DIR structure!
                portals = PortalController.GetPortals();
                // Each portal is visited and its modules are found by definition name.
                foreach (PortalInfo pi in portals)
                {
                    // Modules are found by the definition name "belverex Form"; a module registered
                    // under another definition name is not migrated.
                    modules = ModuleController.GetModulesByDefinition(pi.PortalID, "belverex Form");
                    foreach (ModuleInfo m in modules)
                    {
                        // Failures inside the move are logged there, so one failing module does
                        // not stop the others.
                        this.MoveFiles2NewDirStructure(pi.PortalID, m.ModuleID);
                    }
                }
            }

            // The message is returned whether or not anything was moved.
            return $"Upgrading to version: {version}";
        }

        private void MoveFiles2NewDirStructure(int portalID, int moduleID)
        {
            try
            {
                //1. move the files
                //2. we need moduleID and FormItem.SelectedValue for each entry with Type = 8 for all submissions for the module
                Helpers.CheckFolder(portalID, string.Format("belverex/dorlaBex/{0}/{1}", Base.UPLOAD_FOLDER, moduleID), true);
                // The settings are built from the portal ID rather than from a current request.
                PortalSettings ps = new PortalSettings(portalID);
                // The old flat folder is checked once per module, and deleted once it is empty.
                DotNetNuke.Services.FileSystem.IFolderInfo fi = DotNetNuke.Services.FileSystem.FolderManager.Instance.GetFolder(portalID, "dorlaBex_ReceivedFiles");
                // When the old folder does not exist, for example because an earlier module
                // emptied and deleted it, nothing is done for this module.
                if (fi != null)
                {
                    List<FormSubmissionInfo> fsis = this.GetAll(moduleID);
                    foreach (FormSubmissionInfo fsi in fsis)
                    {
                        // GetSubmissionFromXml without an argument parses this submission's stored
                        // XML into its form items.
                        List<FormItemInfo> fis = fsi.GetSubmissionFromXml();
                        foreach (FormItemInfo fii in fis)
                        {
                            // Only file upload items name a file. Their selected value is the file
                            // name in the old folder.
                            if (fii.FormItemType == FormItemType.FileUpload)
                            {
                                string fileName = fii.FormItemSelectedValue;
                                string fromFileRelativePath = string.Format("dorlaBex_ReceivedFiles/{0}", fileName);
                                string toFileRelativePath = string.Format("belverex/dorlaBex/{0}/{1}", Base.UPLOAD_FOLDER, moduleID);

                                // An upload left empty, or a file that is no longer in the old
                                // folder, gives no file; it is skipped and the next one moved.
                                DotNetNuke.Services.FileSystem.IFileInfo file = DotNetNuke.Services.FileSystem.FileManager.Instance.GetFile(ps.PortalId, fromFileRelativePath);
                                if (file == null)
                                    continue;
                                // The file object is moved into the per-module folder, which is
                                // looked up here by its relative path.
                                DotNetNuke.Services.FileSystem.FileManager.Instance.MoveFile(
                                    file,
                                    DotNetNuke.Services.FileSystem.FolderManager.Instance.GetFolder(ps.PortalId, toFileRelativePath));
                            }
                        }
                    }
                    // Deletes the old folder once no file is left in it, so that the modules
                    // after this one still find theirs. If anything before this line throws, the
                    // folder is kept.
                    if (!Directory.EnumerateFileSystemEntries(fi.PhysicalPath).Any())
                        DotNetNuke.Services.FileSystem.FolderManager.Instance.DeleteFolder(DotNetNuke.Services.FileSystem.FolderManager.Instance.GetFolder(portalID, fi.FolderName));
                }
            }
            catch (Exception exc)
            {
                // Any failure is logged and swallowed, so the upgrade goes on with the next module
                // and still reports success.
                Exceptions.LogException(exc);
            }
        }
        #endregion
    }


}
