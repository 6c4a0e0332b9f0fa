/*
 * Holds one stored form submission, whose answers are an XML string of formItem elements, and
 * turns it into plain text, an HTML table or a reduced XML outline. GetSubmissionFromXml parses
 * that string into FormItemInfo objects through GetItemFromXml. ToText, ToHtml, GetBasicForm and
 * RecipientAddressValue all start from that list, while GetValue scans the raw XML directly for
 * one item by its label. Module settings, read through a controller created on first use, name the
 * items that act as group, headline or drop-down source. The matching properties turn each of
 * those settings into a label and then call GetValue with it. PortalID and the controllers are
 * also created on first use, so ModuleID must be set, by the constructor or by Fill, before any of
 * them is read.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

using belverex.DNN.Modules.BabelFish.Business;

#endregion

namespace belverex.DNN.Modules.Form.Business
{
    /// <summary>
    /// Implements IHydratable through Fill and KeyID, so a data reader row can populate an
    /// instance. Every other output is derived from the FormSubmission XML together with the module
    /// settings.
    /// </summary>
    public class FormSubmissionInfo : IHydratable
    {
        #region Private Members

        /// <summary>
        /// Nullable so that PortalID can tell "not yet known" apart from any real ID. It is set
        /// either by Fill or by the first read of PortalID, and nothing here clears it again.
        /// </summary>
        private int?                        _portalID;
        private int                         _moduleID;
        private int                         _formSubmissionID;
        private String                      _formSubmission;
        private DateTime                    _formSubmissionDate;
        private Boolean                     _formSubmissionApproved;
        private String                      _formSubmissionIPAddress;
        private String                      _formSubmissionLocale;
        /// <summary>
        /// These controller fields start as null and are filled by the protected properties below
        /// on first access. Each instance is then kept and reused for the lifetime of this object.
        /// </summary>
        private FormSubmissionController    _formSubmissionController;
        private FormItemController          _formItemController;
        private BabelFishController         _babelFishController;
        private ModuleController            _moduleController;

        #endregion

        #region Protected Members

        /// <summary>
        /// Initialized once, with the PortalID and ModuleID current at first access. A later change
        /// to ModuleID does not reach an instance that already exists. Reading this property can
        /// itself trigger the module lookup inside PortalID. It supplies the Settings,
        /// PortalSettings and PortalInfo that the value properties, ToHtml and LinkToUploadedFile
        /// depend on.
        /// </summary>
        protected FormSubmissionController FormSubmissionController
        {
            get
            {
                if (_formSubmissionController == null)
                {
                    _formSubmissionController = new FormSubmissionController();
                    _formSubmissionController.Initialize(PortalID, ModuleID);
                }
                return _formSubmissionController;
            }
        }

        protected FormItemController FormItemController
        {
            get
            {
                if (_formItemController == null)
                    _formItemController = new FormItemController();

                return _formItemController;
            }
        }

        protected BabelFishController BabelFishController
        {
            get
            {
                if (_babelFishController == null)
                    _babelFishController = new BabelFishController();

                return _babelFishController;
            }
        }

        protected ModuleController ModuleController
        {
            get
            {
                if (_moduleController == null)
                    _moduleController = new ModuleController();

                return _moduleController;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Resolved lazily. If neither Fill nor an earlier read has set the cache, the module is
        /// fetched by ModuleID alone, with Null.NullInteger passed in place of a tab ID, and its
        /// PortalID is stored. This means ModuleID has to hold the right module before the first
        /// read.
        /// </summary>
        public int PortalID
        {
            get
            {
                if (!_portalID.HasValue)
                    _portalID = ModuleController.GetModule(ModuleID, Null.NullInteger, true).PortalID;

                return _portalID.Value;
            }
        }

        public int ModuleID
        {
            get { return _moduleID; }
            set { _moduleID = value; }
        }

        public int FormSubmissionID
        {
            get { return _formSubmissionID; }
            set { _formSubmissionID = value; }
        }

        public String FormSubmission
        {
            get { return _formSubmission; }
            set { _formSubmission = value; }
        }

        public DateTime FormSubmissionDate
        {
            get { return _formSubmissionDate; }
            set { _formSubmissionDate = value; }
        }

        public Boolean FormSubmissionApproved
        {
            get { return _formSubmissionApproved; }
            set { _formSubmissionApproved = value; }
        }

        public String FormSubmissionIPAddress
        {
            get { return _formSubmissionIPAddress; }
            set { _formSubmissionIPAddress = value; }
        }

        public String FormSubmissionLocale
        {
            get { return _formSubmissionLocale; }
            set { _formSubmissionLocale = value; }
        }

        /// <summary>
        /// Returns the selected value of the first formItem whose label equals the argument exactly
        /// and case-sensitively, or an empty string when no item matches. It walks the raw XML
        /// forward with ReadToFollowing and never parses whole items. Because the reader only moves
        /// forward, it relies on formItemSelectedValue coming before formItemLabel inside each
        /// item. The group, headline and drop-down properties call it, and so does
        /// SubmissionComparer for each comparison.
        /// </summary>
        public String GetValue(String label)
        {
            // suche die angegebene Position 
            XmlTextReader xmlReader = new XmlTextReader(new StringReader(FormSubmission));
            // External resolution is switched off here, and whitespace nodes are skipped so that
            // ReadString returns only the element text.
            xmlReader.WhitespaceHandling = WhitespaceHandling.None;
            xmlReader.XmlResolver = null;
            String Value = String.Empty;
            String Label = String.Empty;

            // search for a "formItem"
            while (xmlReader.ReadToFollowing("formItem"))
            {
                //search deeper into the XML for value nodes
                if (xmlReader.ReadToFollowing("formItemSelectedValue"))
                {
                    Value = xmlReader.ReadString();
                }

                //search deeper into the XML for label nodes
                if (xmlReader.ReadToFollowing("formItemLabel"))
                {
                    Label = xmlReader.ReadString();
                }

                // The first item that matches ends the loop. With duplicate labels, the earlier
                // item's value is the one returned.
                if (Label == label)
                    break;
                else
                {
                    // Both values are reset after a miss, so a non-matching item leaves nothing
                    // behind. If the loop ends without a match, the method returns the empty
                    // string.
                    Value = String.Empty;
                    Label = String.Empty;
                }
            }
            return Value;
        }

        public String GroupItemValue
        {
            get
            {
                if (FormSubmissionController.Settings["GroupOutputBy"] != null)
                {
                    // The setting is read as text, its first ten characters are skipped, and the
                    // rest is parsed as the form item ID. Text shorter than ten characters, or
                    // text that is not numeric after them, throws here.
                    Int32 formItemID = Convert.ToInt32(Convert.ToString(FormSubmissionController.Settings["GroupOutputBy"]).Substring(10));
                    // The ID becomes that item's stored label in the portal's default language,
                    // because GetValue matches by label, not by ID. If a submission was saved
                    // under differently worded label text, the result is an empty string.
                    String formItemLabel = BabelFishController.GetString(PortalID, FormSubmissionController.PortalSettings.DefaultLanguage, String.Concat("belverex.Form.FormItem.", formItemID), "FormItemLabel").StringText;
                    return GetValue(formItemLabel);
                }
                else return String.Empty;
            }
        }
        /// <summary>
        /// Same lookup as GroupItemValue, but driven by the RenderAsHeadline setting. It returns an
        /// empty string when that setting is absent or when the submission has no item with the
        /// resolved label.
        /// </summary>
        public String HeadlineValue
        {
            get
            {
                if (FormSubmissionController.Settings["RenderAsHeadline"] != null)
                {
                    Int32 formItemID = Convert.ToInt32(Convert.ToString(FormSubmissionController.Settings["RenderAsHeadline"]).Substring(10));
                    String formItemLabel = BabelFishController.GetString(PortalID, FormSubmissionController.PortalSettings.DefaultLanguage, String.Concat("belverex.Form.FormItem.", formItemID), "FormItemLabel").StringText;
                    return GetValue(formItemLabel);
                }
                else return String.Empty;
            }
        }
        /// <summary>
        /// Same lookup as GroupItemValue, but driven by the AddToDropDownList setting. It gives the
        /// submitted value that is meant to be offered in a drop-down list.
        /// </summary>
        public String ItemToAddValue
        {
            get
            {
                if (FormSubmissionController.Settings["AddToDropDownList"] != null)
                {
                    Int32 formItemID = Convert.ToInt32(Convert.ToString(FormSubmissionController.Settings["AddToDropDownList"]).Substring(10));
                    String formItemLabel = BabelFishController.GetString(PortalID, FormSubmissionController.PortalSettings.DefaultLanguage, String.Concat("belverex.Form.FormItem.", formItemID), "FormItemLabel").StringText;
                    return GetValue(formItemLabel);
                }
                else return String.Empty;
            }
        }

        /// <summary>
        /// Parses the whole submission on every read and returns the raw selected value of the
        /// first SendTo item. It returns an empty string when there is no such item. ToHtml shows
        /// how this raw value is split into a name and an address.
        /// </summary>
        public String RecipientAddressValue
        {
            get
            {
                List<FormItemInfo> FormItems    = GetSubmissionFromXml();

                String formResult = String.Empty;

                foreach (FormItemInfo formItem in FormItems)
                {
                    if (formItem.FormItemType == FormItemType.SendTo)
                    {
                        formResult = formItem.FormItemSelectedValue;
                        break;
                    }
                }

                return formResult;
            }
        }

        /// <summary>
        /// Plain-text rendering with hidden items left out and no IP address line.
        /// </summary>
        public String ToText()
        {
            return ToText(false, false);
        }

        /// <summary>
        /// Writes each item as its label, a dashed underline, the value, and a blank line. Values
        /// are HTML-decoded, since they are stored encoded. Hidden items appear only when
        /// showHidden is true. Any exception logs the error and turns the whole result into an
        /// empty string, so one bad item discards the entire text.
        /// </summary>
        public String ToText(Boolean showHidden, Boolean includeIPAddressInEmail)
        {
            StringBuilder formResult    = new StringBuilder("");
            try
            {
                List<FormItemInfo> FormItems    = GetSubmissionFromXml();

                foreach (FormItemInfo formItem in FormItems)
                {
                    // The label is written unless the item is hidden and not shown. The underline
                    // is one dash longer than the raw label. For example, "Name" gets "-----", so
                    // a filled item comes out as "Name:\r\n-----\r\nAnn\r\n\r\n".
                    if (formItem.FormItemType == FormItemType.Hidden && showHidden != false || formItem.FormItemType != FormItemType.Hidden)
                        formResult.Append(HttpUtility.HtmlDecode(formItem.FormItemLabel) + ":\r\n" + new String('-', formItem.FormItemLabel.Length + 1) + "\r\n");

                    switch (formItem.FormItemType)
                    {
                        case FormItemType.MultipleSelect:
                            if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                            {
                                formResult.Append("-\r\n");
                            }
                            else
                            {
                                // Several selections are stored joined by ';'. "a;b" becomes the
                                // two lines "- a" and "- b", and an empty segment still writes a
                                // lone "- ".
                                String[] selectedValues = formItem.FormItemSelectedValue.Split(';');
                                foreach (String selectedValue in selectedValues)
                                {
                                    formResult.Append("- ");
                                    // The selection marked with this prefix is replaced by the
                                    // free text typed for "other", but only when the item allows
                                    // an other value. Otherwise the marker is printed as it
                                    // stands.
                                    if (formItem.FormItemOther && selectedValue.StartsWith("OTHER_FOR_CONTROL_"))
                                    {
                                        if (String.IsNullOrEmpty(formItem.FormItemOtherValue))
                                            formResult.Append("-");
                                        else
                                            formResult.Append(HttpUtility.HtmlDecode(formItem.FormItemOtherValue));
                                    }
                                    else
                                        formResult.Append(selectedValue);
                                    formResult.Append("\r\n");
                                }
                            }
                            // This extra line is added whenever both a selection and an other
                            // value exist, whatever FormItemOther says. The localized caption
                            // comes from the shared resource file.
                            if (!String.IsNullOrEmpty(formItem.FormItemSelectedValue) && !String.IsNullOrEmpty(formItem.FormItemOtherValue))
                            {
                                formResult.Append(Localization.GetString("Other.Text", "~/DesktopModules/dorlaBex/App_LocalResources/SharedResources.resx"));
                                formResult.Append(": ");
                                formResult.Append(HttpUtility.HtmlDecode(formItem.FormItemOtherValue));
                                formResult.Append("\r\n");
                            }
                            break;
                        case FormItemType.Checkbox:
                        case FormItemType.SendCopy:
                            // Convert.ToBoolean accepts "True" or "False" in any case and treats
                            // null as false. Any other text, including an empty string, throws,
                            // and the catch then empties the whole result.
                            formResult.Append((Convert.ToBoolean(formItem.FormItemSelectedValue) ? Localization.GetString("Yes.Text") : Localization.GetString("No.Text")) + "\r\n");
                            break;
                        case FormItemType.Date:
                            if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                            {
                                formResult.Append("-\r\n");
                            }
                            else
                            {
                                // Dates are stored as the long produced by DateTime.ToBinary. They
                                // are shown in the current culture's short date pattern, and a
                                // non-numeric value throws into the catch.
                                formResult.Append(DateTime.FromBinary(Convert.ToInt64(formItem.FormItemSelectedValue)).ToString("d"));
                                formResult.Append("\r\n");
                            }
                            break;
                        case FormItemType.FileUpload:
                            if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                            {
                                formResult.Append("-");
                            }
                            else if (HttpContext.Current != null)
                            {
                                // An absolute link can only be built with a live request. Without
                                // one, a filled upload item writes just the line break.
                                formResult.Append(LinkToUploadedFile(formItem.FormItemSelectedValue));
                                if (!String.IsNullOrEmpty(formItem.FormItemOriginalFileName))
                                {
                                    formResult.Append(" (");
                                    formResult.Append(HttpContext.Current.Server.HtmlDecode(formItem.FormItemOriginalFileName));
                                    formResult.Append(")");
                                }
                                formResult.Append("\r\n");
                            }
                            else
                                formResult.Append("\r\n");
                            break;
                        case FormItemType.Hidden:
                            // A hidden item that is not shown writes nothing, not even the line
                            // break after the item.
                            if (!showHidden)
                            {
                                continue;
                            }
                            if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                            {
                                formResult.Append("-");
                            }
                            else
                            {
                                formResult.Append(HttpUtility.HtmlDecode(formItem.FormItemSelectedValue));
                                formResult.Append("\r\n");
                            }
                            break;
                        case FormItemType.DropDownList:
                        case FormItemType.RadioButtonList:
                            if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                            {
                                formResult.Append("-");
                            }
                            else if (formItem.FormItemOther && formItem.FormItemSelectedValue.StartsWith("OTHER_FOR_CONTROL_"))
                            {
                                if (String.IsNullOrEmpty(formItem.FormItemOtherValue))
                                    formResult.Append("-");
                                else
                                    formResult.Append(HttpUtility.HtmlDecode(formItem.FormItemOtherValue));
                            }
                            else
                                formResult.Append(HttpUtility.HtmlDecode(formItem.FormItemSelectedValue));
                            formResult.Append("\r\n");
                            break;
                        default:
                            if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                            {
                                formResult.Append("-");
                            }
                            else
                            {
                                formResult.Append(HttpUtility.HtmlDecode(formItem.FormItemSelectedValue));
                                formResult.Append("\r\n");
                            }
                            break;
                    }
                    // Every item not skipped by the hidden check ends with this break. A value
                    // that appended its own break is followed by one empty line, while a "-"
                    // placeholder written without a break has none.
                    formResult.Append("\r\n");
                }

                // The IP line is appended once, after all items, and only when the caller asks for
                // it.
                if (includeIPAddressInEmail)
                {
                    formResult.Append(Localization.GetString("RemoteIPCaptionLabel.Text", "~/DesktopModules/dorlaBex/App_LocalResources/SharedResources.resx"));
                    formResult.Append(": ");
                    formResult.Append(FormSubmissionIPAddress);
                    formResult.Append("\r\n");
                }
            }
            catch (Exception ex)
            {
                // Clearing the builder makes a failure return an empty string rather than partial
                // text.
                Exceptions.LogException(ex);
                formResult.Remove(0, formResult.Length);
            }

            return formResult.ToString();
        }

        public String ToHtml()
        {
            // Uses the module's ShowLabels setting. A null setting converts to false, and the
            // group, headline, hidden and IP rows are all left out.
            return ToHtml(false, false, Convert.ToBoolean(FormSubmissionController.Settings["ShowLabels"]), false, false);
        }

        public String ToHtml(Boolean showGroupItem, Boolean showHeaderItem, Boolean showLabels, Boolean showHidden)
        {
            // Same as the five-argument overload, but without the IP address row.
            return ToHtml(showGroupItem, showHeaderItem, showLabels, showHidden, false);
        }

        /// <summary>
        /// Builds a two-column table, label and value, with one row per item that passes four
        /// filters: group item, headline item, recipient and hidden. Values are written as stored,
        /// except that text areas are decoded. Any exception logs the error and returns an empty
        /// string, which drops the whole table.
        /// </summary>
        public String ToHtml(Boolean showGroupItem, Boolean showHeaderItem, Boolean showLabels, Boolean showHidden, Boolean includeIPAddressInEmail)
        {
            StringBuilder formResult    = new StringBuilder("");
            try
            {
                // The colgroup sets the 20/80 column split only when labels are shown. Without
                // labels, each row has just the value cell.
                formResult.Append("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\" border=\"0\">");
                if (showLabels)
                    formResult.Append("<colgroup><col width=\"20%\" align=\"right\" /><col width=\"80%\" /></colgroup>");

                List<FormItemInfo> FormItems    = GetSubmissionFromXml();
                foreach (FormItemInfo formItem in FormItems)
                {
                    // Nachschauen, ob das aktuelle Element ein Group-Element ist:
                    String formItemlabelGroup = String.Empty;
                    // Both labels are looked up again for every item. A missing or empty setting
                    // leaves the label empty, so only an item with an empty label can match it.
                    if (!String.IsNullOrEmpty(Convert.ToString(FormSubmissionController.Settings["GroupOutputBy"])))
                    {
                        formItemlabelGroup = BabelFishController.GetString(PortalID, FormSubmissionController.PortalSettings.DefaultLanguage, String.Concat("belverex.Form.FormItem.", Convert.ToString(FormSubmissionController.Settings["GroupOutputBy"]).Substring(10)), "FormItemLabel").StringText;
                    }

                    // Nachschauen, ob das aktuelle Element ein Headline-Element ist:
                    String formItemlabelHeadline = String.Empty;
                    if (!String.IsNullOrEmpty(Convert.ToString(FormSubmissionController.Settings["RenderAsHeadline"])))
                    {
                        formItemlabelHeadline = BabelFishController.GetString(PortalID, FormSubmissionController.PortalSettings.DefaultLanguage, String.Concat("belverex.Form.FormItem.", Convert.ToString(FormSubmissionController.Settings["RenderAsHeadline"]).Substring(10)), "FormItemLabel").StringText;
                    }

                    // The group item is left out only when showGroupItem is false, its label
                    // matches, and the submission holds a value for it. The headline check below
                    // works the same way, so an empty group or headline value is still shown in
                    // the table.
                    if (showGroupItem || formItem.FormItemLabel != formItemlabelGroup || GroupItemValue == String.Empty)
                    {
                        if (showHeaderItem || formItem.FormItemLabel != formItemlabelHeadline || HeadlineValue == String.Empty)
                        {
                            // A SendTo item is rendered only when the ShowRecipient setting is
                            // true. With the setting false, the whole item, including its switch
                            // branch, is skipped.
                            if (formItem.FormItemType != FormItemType.SendTo || (formItem.FormItemType == FormItemType.SendTo && Convert.ToBoolean(FormSubmissionController.Settings["ShowRecipient"])))
                            {
                                // The row and value cell are opened under the same condition used
                                // at the end of the switch, so opening and closing tags always
                                // come in pairs.
                                if (formItem.FormItemType == FormItemType.Hidden && showHidden != false || formItem.FormItemType != FormItemType.Hidden)
                                {
                                    formResult.Append("<tr>");
                                    if (showLabels)
                                        formResult.Append("<td class=\"SubHead\" valign=\"top\">" + formItem.FormItemLabel + ":</td>");

                                    formResult.Append("<td class=\"Normal\" valign=\"top\">");
                                }

                                switch (formItem.FormItemType)
                                {
                                    case FormItemType.TextArea:
                                        // Stored text is decoded only when a request context
                                        // exists. Outside a request, it is written exactly as
                                        // stored.
                                        if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                                            formResult.Append("-");
                                            
                                        else if (HttpContext.Current == null)
                                            formResult.Append(formItem.FormItemSelectedValue);
                                        else
                                            formResult.Append(HttpContext.Current.Server.HtmlDecode(formItem.FormItemSelectedValue));
                                        break;
                                    case FormItemType.MultipleSelect:
                                        formResult.Append("<ul class=\"ListStyle\">");
                                        if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                                        {
                                            formResult.Append("<li>-</li>");
                                        }
                                        else
                                        {
                                            // Same splitting and other-value substitution as in
                                            // ToText, but each selection becomes a list item and
                                            // no extra "other" line follows.
                                            String[] selectedValues = formItem.FormItemSelectedValue.Split(';');
                                            foreach (String selectedValue in selectedValues)
                                            {
                                                formResult.Append("<li>");
                                                if (formItem.FormItemOther && selectedValue.StartsWith("OTHER_FOR_CONTROL_"))
                                                {
                                                    if (String.IsNullOrEmpty(formItem.FormItemOtherValue))
                                                        formResult.Append("-");
                                                    else
                                                        formResult.Append(formItem.FormItemOtherValue);
                                                }
                                                else
                                                    formResult.Append(selectedValue);
                                                formResult.Append("</li>");
                                            }
                                        }
                                        formResult.Append("</ul>");
                                        break;
                                    case FormItemType.Checkbox:
                                    case FormItemType.SendCopy:
                                        // Same boolean rule as in ToText: text other than True or
                                        // False throws into the catch, which empties the table.
                                        formResult.Append(Convert.ToBoolean(formItem.FormItemSelectedValue) ? Localization.GetString("Yes.Text") : Localization.GetString("No.Text"));
                                        break;
                                    case FormItemType.EMailAddress:
                                        if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                                            formResult.Append("-");
                                        else
                                        {
                                            formResult.Append("<a href=\"mailto:");
                                            formResult.Append(formItem.FormItemSelectedValue);
                                            formResult.Append("\">");
                                            formResult.Append(formItem.FormItemSelectedValue);
                                            formResult.Append("</a>");
                                        }
                                        break;
                                    case FormItemType.WebSite:
                                        String linkTarget;
                                        if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                                            formResult.Append("-");
                                        // Only an http or https address, or one without a scheme,
                                        // becomes a link; another scheme, such as javascript:, is
                                        // written as text. Entities and blanks are taken out first,
                                        // as a browser does when it reads the link.
                                        else if (Regex.IsMatch(Regex.Replace(HttpUtility.HtmlDecode(formItem.FormItemSelectedValue), @"[\x00-\x20]", String.Empty), @"^(?!https?:)[^/?#]*:", RegexOptions.IgnoreCase))
                                            formResult.Append(formItem.FormItemSelectedValue);
                                        else
                                        {
                                            // A null link target falls back to None, which adds no
                                            // target attribute to the link.
                                            switch (formItem.FormItemLinkTarget ?? LinkTarget.None)
                                            {
                                                case LinkTarget.Blank:  linkTarget = " target=\"_blank\""; break;
                                                case LinkTarget.Parent: linkTarget = " target=\"_parent\""; break;
                                                case LinkTarget.Self:   linkTarget = " target=\"_self\""; break;
                                                case LinkTarget.Top:    linkTarget = " target=\"_top\""; break;
                                                default:                linkTarget = String.Empty; break;
                                            }
                                            formResult.Append("<a href=\"");
                                            formResult.Append(formItem.FormItemSelectedValue);
                                            formResult.Append("\"");
                                            formResult.Append(linkTarget);
                                            formResult.Append(">");
                                            formResult.Append(formItem.FormItemSelectedValue);
                                            formResult.Append("</a>");
                                        }
                                        break;
                                    case FormItemType.Date:
                                        if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                                            formResult.Append("-");
                                        else
                                            formResult.Append(DateTime.FromBinary(Convert.ToInt64(formItem.FormItemSelectedValue)).ToString("d"));
                                        break;
                                    case FormItemType.SendTo:
                                        if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                                            formResult.Append("-");
                                        else if (Convert.ToBoolean(FormSubmissionController.Settings["ShowRecipient"]))
                                        {
                                            formResult.Append("<a href=\"mailto:");
                                            // The stored value has the form "name [address]". For
                                            // "Ab [cd]", '[' is at 3 and ']' at 6, so the mailto
                                            // gets Substring(4, 2) = "cd" and the link text gets
                                            // Substring(0, 2) = "Ab". A value without brackets
                                            // throws, and the catch then empties the table.
                                            formResult.Append(formItem.FormItemSelectedValue.Substring(formItem.FormItemSelectedValue.IndexOf('[') + 1, formItem.FormItemSelectedValue.IndexOf(']') - formItem.FormItemSelectedValue.IndexOf('[') - 1).Trim());
                                            formResult.Append("\">");
                                            formResult.Append(formItem.FormItemSelectedValue.Substring(0, formItem.FormItemSelectedValue.IndexOf('[') - 1).Trim());
                                            formResult.Append("</a>");
                                        }
                                        break;
                                    case FormItemType.FileUpload:
                                        // Without a request context, a filled upload is also shown
                                        // as "-". The link text prefers the file's original name
                                        // over the stored file name.
                                        if (HttpContext.Current == null || String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                                            formResult.Append("-");
                                        else
                                        {
                                            formResult.Append("<a href=\"");
                                            formResult.Append(LinkToUploadedFile(formItem.FormItemSelectedValue));
                                            formResult.Append("\" target=\"_blank\">");
                                            if (String.IsNullOrEmpty(formItem.FormItemOriginalFileName))
                                                formResult.Append(formItem.FormItemSelectedValue);
                                            else
                                                formResult.Append(formItem.FormItemOriginalFileName);
                                            formResult.Append("</a>");
                                        }
                                        break;
                                    case FormItemType.Hidden:
                                        // A hidden item that is not shown has no row and writes nothing.
                                        if (showHidden)
                                            formResult.Append(String.IsNullOrEmpty(formItem.FormItemSelectedValue) ? "-" : formItem.FormItemSelectedValue);
                                        break;
                                    case FormItemType.DropDownList:
                                    case FormItemType.RadioButtonList:
                                        if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                                            formResult.Append("-");
                                        else if (formItem.FormItemOther && formItem.FormItemSelectedValue.StartsWith("OTHER_FOR_CONTROL_"))
                                        {
                                            if (String.IsNullOrEmpty(formItem.FormItemOtherValue))
                                                formResult.Append("-");
                                            else
                                                formResult.Append(formItem.FormItemOtherValue);
                                        }
                                        else
                                            formResult.Append(formItem.FormItemSelectedValue);
                                        break;
                                    default:
                                        if (String.IsNullOrEmpty(formItem.FormItemSelectedValue))
                                            formResult.Append("-");
                                        else
                                            formResult.Append(formItem.FormItemSelectedValue);
                                        break;
                                }

                                // Closes the row only if it was opened above. A hidden item that
                                // is not shown therefore leaves no trace in the table.
                                if (formItem.FormItemType == FormItemType.Hidden && showHidden != false || formItem.FormItemType != FormItemType.Hidden)
                                    formResult.Append("</td></tr>");
                            }
                        }
                    }
                }

                // The IP row is added after all item rows and before the closing table tag.
                if (includeIPAddressInEmail)
                {
                    formResult.Append("<tr><td class=\"SubHead\" valign=\"top\">");
                    formResult.Append(Localization.GetString("RemoteIPCaptionLabel.Text", "~/DesktopModules/dorlaBex/App_LocalResources/SharedResources.resx"));
                    formResult.Append(":</td><td>");
                    formResult.Append(FormSubmissionIPAddress);
                    formResult.Append("</td></tr>");
                }
                formResult.Append("</table>");
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                // Clearing the builder makes a failure return an empty string rather than a
                // half-built table.
                formResult.Remove(0, formResult.Length);
            }

            return formResult.ToString();
        }

        /// <summary>
        /// Produces a small XML outline of the form that holds only each item's type, sort value
        /// and label. The items are ordered by FormItemComparer before writing. Values are not
        /// included, and the labels are inserted as they are.
        /// </summary>
        public String GetBasicForm()
        {
            List<FormItemInfo> FormItems    = GetSubmissionFromXml();

            // Sorts the freshly parsed list in place; the stored FormSubmission string is not
            // changed.
            FormItems.Sort(new FormItemComparer().Compare);

            StringBuilder formResult    = new StringBuilder();

            formResult.Append("<Form>");
            foreach (FormItemInfo formItem in FormItems)
            {
                formResult.Append("<FormItem>");
                formResult.Append(String.Format("<FormItemType>{0}</FormItemType>",  formItem.FormItemType));
                formResult.Append(String.Format("<SortValue>{0}</SortValue>",        formItem.SortValue));
                formResult.Append(String.Format("<FormItemLabel>{0}</FormItemLabel>", formItem.FormItemLabel));
                formResult.Append("</FormItem>");
            }
            formResult.Append("</Form>");

            return formResult.ToString();
        }

        /// <summary>
        /// Parses this object's own FormSubmission string. A null string makes the StringReader
        /// constructor throw.
        /// </summary>
        public List<FormItemInfo> GetSubmissionFromXml()
        {
            return GetSubmissionFromXml(FormSubmission);
        }

        /// <summary>
        /// Finds every formItem element in the given XML and builds one FormItemInfo from each, in
        /// document order. An input with no formItem elements gives an empty list.
        /// </summary>
        public List<FormItemInfo> GetSubmissionFromXml(String xmlSubmissions)
        {
            XmlTextReader xmlReader     = new XmlTextReader(new StringReader(xmlSubmissions));
            xmlReader.WhitespaceHandling = WhitespaceHandling.None;
            xmlReader.XmlResolver = null;
            List<FormItemInfo> FormItems= new List<FormItemInfo>();
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "formItem")
                {
                    // ReadSubtree limits GetItemFromXml to a single item. Closing that subtree
                    // reader leaves the outer reader at the item's end tag, so the next Read
                    // continues with the following sibling.
                    XmlReader includeReader = xmlReader.ReadSubtree();
                    FormItems.Add(GetItemFromXml(includeReader));
                    includeReader.Close();
                }
            }

            xmlReader.Close();

            return FormItems;
        }
        
        /// <summary>
        /// Reads the child elements of one formItem and copies each known element into the matching
        /// property. Unknown elements are ignored. Optional numeric fields that are empty or
        /// unparsable keep their defaults, while a bad type, sort value or boolean throws to the
        /// caller.
        /// </summary>
        public FormItemInfo GetItemFromXml(XmlReader reader)
        {
            FormItemInfo formItemInfo   = new FormItemInfo();
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element) // we want the whole node (differentiated from the whole node's content)
                    continue;

                switch (reader.Name)
                {
                    case "formItemType":
                        // The number is a 1-based position in Enum.GetValues, which lists values
                        // in ascending order, so "1" picks the lowest value. "0", or a number past
                        // the end, throws.
                        formItemInfo.FormItemType               = (FormItemType)Enum.GetValues(typeof(FormItemType)).GetValue(Convert.ToInt32(reader.ReadString()) - 1);
                        break;

                    case "formItemValue":
                        formItemInfo.FormItemValue              = reader.ReadString();
                        break;

                    case "formItemSelectedValue":
                        formItemInfo.FormItemSelectedValue      = reader.ReadString();
                        break;

                    case "formItemOriginalFileName":
                        formItemInfo.FormItemOriginalFileName   = reader.ReadString();
                        break;

                    case "formItemLabel":
                        formItemInfo.FormItemLabel              = reader.ReadString();
                        break;

                    case "formItemRepeatColumns":
                        // An empty element has no text to parse, so the property keeps its
                        // default.
                        if (reader.IsEmptyElement)
                            continue;
                        String formItemRepeatColumns    = reader.ReadString();
                        Int32  repeatColumns            = 0;
                        // TryParse leaves a non-numeric value at the default and throws nothing,
                        // unlike the Convert calls used for the sort value and flags.
                        if (Int32.TryParse(formItemRepeatColumns, out repeatColumns))
                            formItemInfo.FormItemRepeatColumns = repeatColumns;
                        break;

                    case "formItemSortValue":
                        // Convert.ToInt32 throws on empty or non-numeric text. This is the same in
                        // the Convert.ToBoolean cases below, which take only True or False.
                        formItemInfo.SortValue = Convert.ToInt32(reader.ReadString());
                        break;

                    case "formItemRequired":
                        formItemInfo.FormItemRequired = Convert.ToBoolean(reader.ReadString());
                        break;

                    case "formItemWidth":
                        if (reader.IsEmptyElement)
                            continue;
                        String formItemWidth    = reader.ReadString();
                        Int32 width             = 0;
                        if (Int32.TryParse(formItemWidth, out width))
                            formItemInfo.Width = width;
                        break;

                    case "formItemHeight":
                        if (reader.IsEmptyElement)
                            continue;
                            
                        String formItemHeight   = reader.ReadString();
                        Int32  height           = 0;
                        if (Int32.TryParse(formItemHeight, out height))
                            formItemInfo.Height = height;
                        break;

                    case "formItemLinkTarget":
                        if (reader.IsEmptyElement)
                        {
                            // An empty link-target element is set explicitly to None rather than
                            // left unset.
                            formItemInfo.FormItemLinkTarget = LinkTarget.None;
                        }
                        else
                        {
                            // Uses the same 1-based position rule as the item type. Any parse or
                            // range error here falls back to None, so a bad link target never
                            // stops the parse.
                            try { formItemInfo.FormItemLinkTarget = (LinkTarget)Enum.GetValues(typeof(LinkTarget)).GetValue(Convert.ToInt32(reader.ReadString()) - 1); }
                            catch { formItemInfo.FormItemLinkTarget = LinkTarget.None; }
                        }
                        break;

                    case "formItemValidationExpression":
                        if (reader.IsEmptyElement)
                            continue;
                        formItemInfo.ValidationExpression   = reader.ReadString();
                        break;

                    case "formItemOther":
                        formItemInfo.FormItemOther          = Convert.ToBoolean(reader.ReadString());
                        break;

                    case "formItemOtherValue":
                        if (reader.IsEmptyElement)
                            continue;
                        formItemInfo.FormItemOtherValue     = reader.ReadString();
                        break;

                    case "formItemHelpText":
                        if (reader.IsEmptyElement)
                            continue;
                        formItemInfo.FormItemHelpText       = reader.ReadString();
                        break;

                    case "formItemTemplate":
                        if (!reader.IsEmptyElement)
                            formItemInfo.FormItemTemplate   = reader.ReadString();
                        break;
                }
            }

            return formItemInfo;
        }

        #endregion

        #region Constructors

        public FormSubmissionInfo()
        { }

        /// <summary>
        /// PortalID is not stored by this constructor, so the first read of PortalID resolves it
        /// from the module.
        /// </summary>
        public FormSubmissionInfo(Int32 portalID, Int32 moduleID, Int32 formSubmissionID, String formSubmission, DateTime formSubmissionDate, Boolean formSubmissionApproved, String formSubmissionIPAddress, String formSubmissionLocale)
        {
            ModuleID                    = moduleID;
            FormSubmissionID            = formSubmissionID;
            FormSubmission              = formSubmission;
            FormSubmissionDate          = formSubmissionDate;
            FormSubmissionApproved      = formSubmissionApproved;
            FormSubmissionIPAddress     = formSubmissionIPAddress;
            FormSubmissionLocale        = formSubmissionLocale;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Builds an absolute URL to an uploaded file from the current request. The path is:
        /// scheme, server name, application path, the portal home directory, a fixed folder, the
        /// upload folder, the module ID, and the file name. Callers must make sure
        /// HttpContext.Current is not null.
        /// </summary>
        private String LinkToUploadedFile(String fileName)
        {
            StringBuilder path = new StringBuilder();

            // make Https or Http
            path.Append(HttpContext.Current.Request.ServerVariables["HTTPS"] == "off" ? "http://" : "https://");

            // add domain
            path.Append(HttpContext.Current.Request.ServerVariables["SERVER_NAME"]);

            // An application path of "/" already ends in a slash, so the check below adds none.
            // For "/app" it adds one, giving "/app/".
            path.Append(HttpContext.Current.Request.ApplicationPath);

            // ErrorHandling for missing "/"
            path.Append(path[path.Length - 1] == '/' ? String.Empty : "/");
            // Adds a slash only when the portal home directory does not already end with one.
            path.Append(FormSubmissionController.PortalInfo.HomeDirectory);

            // ErrorHandling for missing "/"
            path.Append(path[path.Length - 1] == '/' ? String.Empty : "/");

            // attach belverexspace "/" path with belverex userfiles
            path.Append("belverex/dorlaBex/");

            // attach belverex uploadfolder
            path.Append(Base.UPLOAD_FOLDER);

            // attach moduleID
            path.Append("/");
            // Uploads are grouped by module, so the same file name can exist once per module.
            path.Append(ModuleID);
            
            // attach filename
            path.Append("/");
            path.Append(fileName);

            return path.ToString();
        }

        #endregion

        #region IHydratable Members

        /// <summary>
        /// Copies one data reader row into the properties. Null.SetNull converts a database null
        /// into the platform's null value for that field's type. Every column named here must be
        /// present in the row.
        /// </summary>
        public void Fill(System.Data.IDataReader dr)
        {
            ModuleID                = Convert.ToInt32(Null.SetNull(dr["ModuleID"], ModuleID));
            FormSubmissionID        = Convert.ToInt32(Null.SetNull(dr["FormSubmissionID"], FormSubmissionID));
            FormSubmission          = Convert.ToString(Null.SetNull(dr["FormSubmission"], FormSubmission));
            FormSubmissionDate      = Convert.ToDateTime(Null.SetNull(dr["FormSubmissionDate"], FormSubmissionDate));
            FormSubmissionApproved  = Convert.ToBoolean(Null.SetNull(dr["FormSubmissionApproved"], FormSubmissionApproved));
            FormSubmissionIPAddress = Convert.ToString(Null.SetNull(dr["FormSubmissionIPAddress"], FormSubmissionIPAddress));
            FormSubmissionLocale    = Convert.ToString(Null.SetNull(dr["FormSubmissionLocale"], FormSubmissionLocale));
            // The fallback argument PortalID is evaluated before the call. Whenever _portalID is
            // still unset, this runs the module lookup even if the row holds a PortalID.
            _portalID               = Convert.ToInt32(Null.SetNull(dr["PortalID"], PortalID));
        }

        /// <summary>
        /// Maps the IHydratable key onto FormSubmissionID, so setting KeyID changes the submission
        /// ID.
        /// </summary>
        public int KeyID
        {
            get { return FormSubmissionID; }
            set { FormSubmissionID = value; }
        }

        #endregion
    }
}
