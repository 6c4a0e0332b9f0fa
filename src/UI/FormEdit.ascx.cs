/*
 * Edits one form item of a module: it loads the item named by the FormItemID request parameter or
 * starts a new one, shows only the input panels the picked type uses, and saves, deletes or
 * reorders the item through FormItemController. Localizable texts (label, help text, values,
 * selected values, template) are kept per locale in the view-state dictionary Aquarium under keys
 * such as "FormItemLabel.en-US". The locale selector's handlers fill the text boxes from Aquarium
 * and write them back into it, and saving flushes the current boxes before checking the default
 * language. Page_Load must set FormItem before any handler runs, because FormItems, FormItemIndex
 * and the ownership checks all read it. Module settings that point at an item as "[FORMITEM]" plus
 * its ID decide which items can't be deleted, and other settings decide which types the list
 * offers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Common;

using belverex.DNN.Modules.Form.Business;
using belverex.DNN.Modules.BabelFish.Business;

namespace belverex.DNN.Modules.Form.UI
{
  /// <summary>
  /// Zentrale Stelle zur Erstellung / Ändern / Löschen von Formularbestandteilen.
  /// </summary>
  public class FormEdit : PortalModuleBase
  {
    #region ===== Controls ==================================================
    /// <summary>
    /// ASP.NET assigns these protected fields to the markup controls whose IDs match their names,
    /// so renaming one here needs the same change in the markup.
    /// </summary>
    protected LabelControl FormItemTypeLabel;
    protected DropDownList FormItemTypeList;
    protected SectionHeadControl LocalizablePropertiesHead;
    protected HtmlGenericControl MLPanel;
    protected BabelFish.UI.LocaleSelector FormItemLocaleSelector;
    protected Panel FormItemLabelPanel;
    protected LabelControl FormItemLabelLabel;
    protected TextBox FormItemLabelTextBox;
    protected RequiredFieldValidator FormItemLabelValidator;
    protected System.Web.UI.WebControls.Image FormItemLabelRequired;
    /// <summary>
    /// Shown by UpdateButton_Click when the portal's default language has no label, whichever
    /// locale is being edited.
    /// </summary>
    protected System.Web.UI.WebControls.Label NoLabelForPortalDefaultErrorMessageLabel;
    protected Panel FormItemHelpTextPanel;
    protected LabelControl FormItemHelpTextLabel;
    protected TextBox FormItemHelpTextTextBox;
    protected Panel FormItemValuesPanel;
    protected LabelControl FormItemValuesLabel;
    protected TextBox FormItemValuesTextBox;
    protected RequiredFieldValidator FormItemValueValidator;
    /// <summary>
    /// Used only for the Date type; Change_Type and the locale handler switch it on in place of the
    /// plain required validator.
    /// </summary>
    protected belverex.UI.WebControls.Validators.DateValidator FormItemValueDateValidator;
    protected System.Web.UI.WebControls.Image FormItemValueRequired;
    /// <summary>
    /// Shown by UpdateButton_Click when the type needs a value and the default language has none.
    /// </summary>
    protected System.Web.UI.WebControls.Label NoValueForPortalDefaultErrorMessageLabel;
    protected Panel FormItemSelectedValuesPanel;
    protected LabelControl FormItemSelectedValuesLabel;
    protected TextBox FormItemSelectedValuesTextBox;
    protected Panel FormItemTemplatePanel;
    protected LabelControl FormItemTemplateLabel;
    protected TextBox FormItemTemplateTextBox;
    /// <summary>
    /// Both links run client script registered in their Load handlers that overwrites the template
    /// box: Reset with this item's stored template, SetDefault with the module's FormItemTemplate
    /// setting.
    /// </summary>
    protected HyperLink ResetFormItemTemplateHyperLink;
    protected HyperLink SetDefaultFormItemTemplate;
    protected Panel CommonPropertiesPanel;
    protected SectionHeadControl OtherPropertiesHead;
    protected HtmlGenericControl FormPropertiesPanel;
    protected Panel FormItemOtherPanel;
    protected CheckBox FormItemOtherCheckBox;
    protected LabelControl FormItemOtherLabel;
    protected Panel FormItemWidthPanel;
    protected LabelControl FormItemWidthLabel;
    protected TextBox FormItemWidthTextBox;
    protected CompareValidator FormItemWidthTextBoxValidator;
    protected Panel FormItemHeightPanel;
    protected LabelControl FormItemHeightLabel;
    protected TextBox FormItemHeightTextBox;
    protected CompareValidator FormItemHeightTextBoxValidator;
    protected Panel FormItemRepeatColumnsPanel;
    protected LabelControl FormItemRepeatColumnsLabel;
    protected TextBox FormItemRepeatColumnsTextBox;
    protected Panel RequiredPanel;
    protected CheckBox RequiredCheckBox;
    protected LabelControl RequiredLabel;
    protected Panel FormItemLinkTargetPanel;
    protected LabelControl FormItemLinkTargetLabel;
    protected DropDownList FormItemLinkTargetDropDownList;
    protected Panel ValidationExpressionPanel;
    protected LabelControl ValidationExpressionLabel;
    protected TextBox ValidationExpressionTextBox;
    protected Panel MovePanel;
    protected DotNetNuke.UI.WebControls.CommandButton MoveTop;
    protected DotNetNuke.UI.WebControls.CommandButton MoveUp;
    protected DotNetNuke.UI.WebControls.CommandButton MoveDn;
    protected DotNetNuke.UI.WebControls.CommandButton MoveBottom;
    protected DotNetNuke.UI.WebControls.CommandButton UpdateButton;
    protected DotNetNuke.UI.WebControls.CommandButton CancelButton;
    protected DotNetNuke.UI.WebControls.CommandButton DeleteButton;
    protected ValidationSummary FormItemValidation;
    #endregion
    #region ===== Properties ================================================
    /// <summary>
    /// Set by Page_Load on every request, so every handler that runs after it works on the same
    /// item.
    /// </summary>
    private FormItemInfo formItem;

    protected FormItemInfo FormItem
    {
      get
      {
        return this.formItem;
      }
      set
      {
        this.formItem = value;
      }
    }

    /// <summary>
    /// Created on first use and kept for the rest of this control instance.
    /// </summary>
    private FormItemController controller;

    protected FormItemController Controller
    {
      get
      {
        if (this.controller == null)
        {
          this.controller = new FormItemController();
        }
        return this.controller;
      }
    }

    private BabelFishController babelFishController;

    protected BabelFishController BabelFishController
    {
      get
      {
        if (this.babelFishController == null)
        {
          this.babelFishController = new BabelFishController();
        }
        return this.babelFishController;
      }
    }

    /// <summary>
    /// Loaded once per request by the item's ModuleID, so FormItem must already be set; its order
    /// is the position FormItemIndex and the move buttons work with.
    /// </summary>
    private List<FormItemInfo> formItems;

    protected List<FormItemInfo> FormItems
    {
      get
      {
        if (this.formItems == null)
        {
          this.formItems = this.Controller.GetAll(this.FormItem.ModuleID);
        }

        return this.formItems;
      }
    }

    /// <summary>
    /// True as soon as any item of the module is a SendTo item; Page_Load then disables the SendTo
    /// entry for every other item.
    /// </summary>
    protected bool HasSendToItem
    {
      get
      {
        var hasSendToItem = false;

        foreach (FormItemInfo formItem in this.FormItems)
        {
          if (formItem.FormItemType == FormItemType.SendTo)
          {
            hasSendToItem = true;
            break;
          }
        }

        return hasSendToItem;
      }
    }

    /// <summary>
    /// True when e-mail submission is off, when the module already has a SendCopy item, or when the
    /// sender is a placeholder; Page_Load then disables the SendCopy entry for other items.
    /// </summary>
    protected bool HideSendCopy
    {
      get
      {
        var hideSendCopy = false;

        if (!this.SubmitByEMail)
        {
          hideSendCopy = true;
        }
        else
        {
          foreach (FormItemInfo formItem in this.FormItems)
          {
            if (formItem.FormItemType == FormItemType.SendCopy)
            {
              hideSendCopy = true;
              break;
            }
          }

          if (!hideSendCopy)
          {
            // With e-mail on and no SendCopy item yet, the option still hides when the sender is
            // "[ADMIN]", "[HOST]" or any value starting with "[USERID]", e.g. "[USERID]5".
            hideSendCopy = this.SenderAddress == "[ADMIN]" || this.SenderAddress == "[HOST]" || this.SenderAddress.StartsWith("[USERID]");
          }
        }

        return hideSendCopy;
      }
    }

    /// <summary>
    /// Cached position of the current item; stays empty until FormItemIndex first finds it.
    /// </summary>
    private int? formItemIndex;

    /// <summary>
    /// Searches FormItems for the current item's ID; only read for stored items. When no item
    /// matches, the nullable stays empty and reading Value throws InvalidOperationException.
    /// </summary>
    protected int FormItemIndex
    {
      get
      {
        if (!this.formItemIndex.HasValue)
        {
          var items = this.FormItems;
          for (var i = 0; i < items.Count; i++)
          {
            if (items[i].FormItemID == this.FormItem.FormItemID)
            {
              this.formItemIndex = i;
              break;
            }
          }
        }

        return this.formItemIndex.Value;
      }
    }

    private PortalSecurity portalSecurity;

    protected PortalSecurity PortalSecurity
    {
      get
      {
        if (this.portalSecurity == null)
        {
          this.portalSecurity = new PortalSecurity();
        }

        return this.portalSecurity;
      }
    }

    /// <summary>
    /// Per-locale texts of the item, kept in view state so they survive postbacks while the user
    /// switches locales; keys are the field name, a dot and the locale. The getter stores an empty
    /// dictionary on first read, so callers never get null.
    /// </summary>
    protected Dictionary<string, string> Aquarium
    {
      get
      {
        var r = (Dictionary<string, string>)this.ViewState["Aquarium"];
        if (r == null)
        {
          this.ViewState["Aquarium"] = new Dictionary<string, string>();
        }
        return (Dictionary<string, string>)this.ViewState["Aquarium"];
      }
      set
      {
        this.ViewState["Aquarium"] = value;
      }
    }

    /// <summary>
    /// Resource file for the shared captions of the type and link target lists, built from the
    /// control's path.
    /// </summary>
    protected string SharedResourceFile
    {
      get
      {
        return base.ControlPath + Localization.LocalResourceDirectory + "/" + Localization.LocalSharedResourceFile;
      }
    }

    /// <summary>
    /// Convert.ToBoolean turns a missing setting into false, so e-mail submission counts as off
    /// until set.
    /// </summary>
    protected bool SubmitByEMail
    {
      get
      {
        return Convert.ToBoolean(this.Settings["SubmitByEMail"]);
      }
    }

    /// <summary>
    /// Falls back to the portal's e-mail only when the setting is absent; a stored value such as
    /// "[FORMITEM]12" names the item that supplies the sender.
    /// </summary>
    protected string SenderAddress
    {
      get
      {
        var senderAddress = this.Settings["SenderAddress"];
        if (senderAddress == null)
        {
          return this.PortalSettings.Email;
        }
        else
        {
          return senderAddress.ToString();
        }
      }
    }

    /// <summary>
    /// Convert.ToString gives an empty string for a missing setting; Page_Load compares this and
    /// the next two settings with "[FORMITEM]" plus the item ID.
    /// </summary>
    protected string AddToDropDownListItem
    {
      get
      {
        return Convert.ToString(this.Settings["AddToDropDownList"]);
      }
    }

    protected string GroupOutputByItem
    {
      get
      {
        return Convert.ToString(this.Settings["GroupOutputBy"]);
      }
    }

    protected string RenderAsHeadlineItem
    {
      get
      {
        return Convert.ToString(this.Settings["RenderAsHeadline"]);
      }
    }

    /// <summary>
    /// Stored templates are HTML-encoded; a missing setting or a failing decode falls back to the
    /// default template, and the next three properties follow the same pattern.
    /// </summary>
    protected string FormHeaderTemplate
    {
      get
      {
        object formHeaderTemplate = this.Settings["FormHeaderTemplate"];
        if (formHeaderTemplate == null)
        {
          return Base.DEFAULT_FORM_HEADER_TEMPLATE;
        }
        try
        {
          return this.Server.HtmlDecode(Convert.ToString(formHeaderTemplate));
        }
        catch
        {
          return Base.DEFAULT_FORM_HEADER_TEMPLATE;
        }
      }
    }

    /// <summary>
    /// The module-wide template that SetDefaultFormItemTemplateHyperLink_Load writes into the
    /// item's template box.
    /// </summary>
    protected string FormItemTemplate
    {
      get
      {
        object formItemTemplate = this.Settings["FormItemTemplate"];
        if (formItemTemplate == null)
        {
          return Base.DEFAULT_FORM_ITEM_TEMPLATE;
        }

        try
        {
          return this.Server.HtmlDecode(Convert.ToString(formItemTemplate));
        }
        catch
        {
          return Base.DEFAULT_FORM_ITEM_TEMPLATE;
        }
      }
    }

    protected string LabelTemplate
    {
      get
      {
        object labelTemplate = this.Settings["LabelTemplate"];
        if (labelTemplate == null)
        {
          return Base.DEFAULT_FORM_LABEL_TEMPLATE;
        }

        try
        {
          return this.Server.HtmlDecode(Convert.ToString(labelTemplate));
        }
        catch
        {
          return Base.DEFAULT_FORM_LABEL_TEMPLATE;
        }
      }
    }

    protected string FormFooterTemplate
    {
      get
      {
        var formFooterTemplate = this.Settings["FormFooterTemplate"];
        if (formFooterTemplate == null)
        {
          return Base.DEFAULT_FORM_FOOTER_TEMPLATE;
        }

        try
        {
          return this.Server.HtmlDecode(Convert.ToString(formFooterTemplate));
        }
        catch
        {
          return Base.DEFAULT_FORM_FOOTER_TEMPLATE;
        }
      }
    }
    #endregion
    #region ===== EventHandling ==============================================
    //
    // Control-Init-EventHandling
    //
    protected void Page_Init(object sender, EventArgs e)
    {
      // UpdateButton Handlings
      this.UpdateButton.Click += new EventHandler(this.UpdateButton_Click);
      // Wired in Init so the handlers exist before ASP.NET raises postback events for these
      // buttons.
      this.CancelButton.Click += new EventHandler(this.CancelButton_Click);
      this.DeleteButton.Click += new EventHandler(this.DeleteButton_Click);
      this.MoveTop.Click += new EventHandler(this.MoveTop_Click);
      this.MoveUp.Click += new EventHandler(this.MoveUp_Click);
      this.MoveDn.Click += new EventHandler(this.MoveDn_Click);
      this.MoveBottom.Click += new EventHandler(this.MoveBottom_Click);
      // UpdateRequested writes the boxes into Aquarium for the selector's ProcessedLocale;
      // SelectedIndexChanged fills them from Aquarium for its CurrentLocale.
      this.FormItemLocaleSelector.UpdateRequested += new EventHandler(this.FormItemLocaleSelector_UpdateRequested);
      this.FormItemLocaleSelector.SelectedIndexChanged += new EventHandler(this.FormItemLocaleSelector_SelectedIndexChanged);
      this.FormItemLocaleSelector.Load += new EventHandler(this.FormItemLocaleSelector_Load);
    }

    //
    // Control-Load-EventHandling
    //
    protected void Page_Load(object sender, System.EventArgs e)
    {
      try
      {
        // Request.Params also covers form fields and cookies; a non-numeric value makes int.Parse
        // throw, which the catch below hands to DNN.
        if ((this.Request.Params["FormItemID"]) != null)
        {
          this.FormItem = this.Controller.Get(int.Parse(this.Request.Params["FormItemID"]));
        }
        else
        {
          // A new item gets the current module; UpdateValues adds rather than changes an item
          // whose FormItemID is 0.
          this.FormItem = new FormItemInfo();
          this.MovePanel.Visible = false;
          this.DeleteButton.Visible = false;
          this.FormItem.ModuleID = this.ModuleId;
        }

        // Lists, confirm scripts and field values are set only on the first request; postbacks
        // keep them through view state.
        if (!this.Page.IsPostBack)
        {
          this.CreateFormTypeEntries();
          this.CreateLinkTargets();
          // The indexes assume the CommandButton's children put an ImageButton first and a
          // LinkButton third; both get a confirm that cancels the postback when the user declines.
          ImageButton imageButton = (ImageButton)this.DeleteButton.Controls[0];
          LinkButton linkButton = (LinkButton)this.DeleteButton.Controls[2];
          imageButton.Attributes.Add("onClick", "javascript:return confirm('" + Localization.GetString("DeleteItem.Text") + "');");
          linkButton.Attributes.Add("onClick", "javascript:return confirm('" + Localization.GetString("DeleteItem.Text") + "');");

          // Only a stored item has values to copy into the fields; a new item keeps the blank
          // fields.
          if (this.FormItem.FormItemID > 0)
          {
            // An item from another portal or module is never shown; the page redirects to the
            // module's main view instead.
            if (this.FormItem.PortalID == this.PortalId && this.FormItem.ModuleID == this.ModuleId)
            {
              // The list values are the enum's integer values, as CreateFormTypeEntries binds
              // them.
              this.FormItemTypeList.SelectedValue = ((int)this.FormItem.FormItemType).ToString();

              // Dürfen nicht gelöscht werden...
              if (this.AddToDropDownListItem == string.Format("[FORMITEM]{0}", this.FormItem.FormItemID) ||
                this.GroupOutputByItem == string.Format("[FORMITEM]{0}", this.FormItem.FormItemID) ||
                this.RenderAsHeadlineItem == string.Format("[FORMITEM]{0}", this.FormItem.FormItemID))
              {
                // A module setting that names this item, e.g. "[FORMITEM]12" for item 12, would
                // point at nothing after a delete, so deleting is disabled.
                this.DeleteButton.Enabled = false;
              }
              else if (this.SenderAddress == string.Format("[FORMITEM]{0}", this.FormItem.FormItemID)) // ...und dürfen auch nicht leer sein.
              {
                // The item that supplies the sender address must stay required, so its checkbox is
                // locked as well as the delete button.
                this.RequiredCheckBox.Enabled = false;
                this.DeleteButton.Enabled = false;
              }
              else
              {
                this.DeleteButton.Enabled = true;
              }

              // Width, height and columns are nullable; an unset value gives an empty string, so
              // the box stays blank.
              this.FormItemWidthTextBox.Text = this.FormItem.Width.ToString();
              this.FormItemHeightTextBox.Text = this.FormItem.Height.ToString();
              this.FormItemRepeatColumnsTextBox.Text = this.FormItem.FormItemRepeatColumns.ToString();
              this.FormItemOtherCheckBox.Checked = this.FormItem.FormItemOther;
              // An item with no link target, null or the 0 that Fill makes of it, shows None.
              this.FormItemLinkTargetDropDownList.SelectedValue = ((int)(this.FormItem.FormItemLinkTarget > LinkTarget.None ? this.FormItem.FormItemLinkTarget.Value : LinkTarget.None)).ToString();
              this.ValidationExpressionTextBox.Text = this.FormItem.ValidationExpression;

              if (this.SenderAddress == string.Format("[FORMITEM]{0}", this.FormItem.FormItemID))
              {
                // Forced on for the sender-address item, matching the locked checkbox above.
                this.RequiredCheckBox.Checked = true;
              }
              else
              {
                this.RequiredCheckBox.Checked = this.FormItem.FormItemRequired;
              }


              // Top and Up need a predecessor, Down and Bottom a successor; with three items the
              // last one (index 2) gets only Top and Up.
              this.MoveTop.Enabled = this.FormItemIndex > 0;
              this.MoveUp.Enabled = this.FormItemIndex > 0;
              this.MoveDn.Enabled = this.FormItemIndex < this.FormItems.Count - 1;
              this.MoveBottom.Enabled = this.FormItemIndex < this.FormItems.Count - 1;
            }
            else
            {
              // Dieser Fall sollte eigentlich nie eintreten...
              this.Response.Redirect(Globals.NavigateURL(), false);
            }
          }

          // Runs after the list has its value, so the panels match the stored type; a new item
          // gets the panels of the list's first entry.
          this.Change_Type();
        }

        // Runs on every request; Items[value - 1] assumes the list is ordered by enum value
        // starting at 1, as in PickedFormItemType.
        if (this.HasSendToItem && this.FormItem.FormItemType != FormItemType.SendTo)
        {
          this.FormItemTypeList.Items[Convert.ToInt32(FormItemType.SendTo) - 1].Enabled = false;
        }

        if (this.HideSendCopy && this.FormItem.FormItemType != FormItemType.SendCopy)
        {
          this.FormItemTypeList.Items[Convert.ToInt32(FormItemType.SendCopy) - 1].Enabled = false;
        }

        // Validator messages are set on every request, since they aren't read from view state
        // here.
        this.Get_Texts();
      }
      catch (Exception exc)
      {
        // DNN's module load exception handling shows or logs the error instead of failing the
        // page.
        Exceptions.ProcessModuleLoadException(this, exc);
      }
    }

    protected void FormItemTypeList_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      this.Change_Type();
    }

    /// <summary>
    /// On the first request, loads every stored string of this item into Aquarium and fills the
    /// boxes for the selector's current locale.
    /// </summary>
    protected void FormItemLocaleSelector_Load(object sender, System.EventArgs e)
    {
      if (!this.Page.IsPostBack)
      {
        // Strings are looked up under "belverex.Form.FormItem." plus the item ID; null is treated
        // as no strings.
        List<BabelFishInfo> strings = this.BabelFishController.GetStrings(this.PortalId, "belverex.Form.FormItem." + this.FormItem.FormItemID.ToString(), false);
        if (strings != null)
        {
          foreach (BabelFishInfo str in strings)
          {
            // Key example: "FormItemLabel" in locale "de-DE" becomes "FormItemLabel.de-DE"; Add
            // throws ArgumentException if the list holds the same key and locale twice.
            this.Aquarium.Add(str.StringKey + "." + str.Locale, str.StringText);

            if (str.Locale == this.FormItemLocaleSelector.CurrentLocale)
            {
              switch (str.StringKey)
              {
                case "FormItemLabel":
                  // Label and template are HTML-decoded for editing; help text and selected values
                  // are shown as stored.
                  this.FormItemLabelTextBox.Text = this.Server.HtmlDecode(str.StringText);
                  break;

                case "FormItemHelpText":
                  this.FormItemHelpTextTextBox.Text = str.StringText;
                  break;

                case "FormItemValue":
                  if (!string.IsNullOrEmpty(str.StringText))
                  {
                    // Date values are stored as DateTime binary values and turned into a short
                    // date by DateText; other types are decoded.
                    switch (formItem.FormItemType)
                    {
                      case FormItemType.Date:
                        this.FormItemValuesTextBox.Text = DateText(str.StringText);
                        break;

                      default:
                        this.FormItemValuesTextBox.Text = this.Server.HtmlDecode(str.StringText);
                        break;
                    }
                  }
                  break;

                case "FormItemSelectedValue":
                  this.FormItemSelectedValuesTextBox.Text = str.StringText;
                  break;

                case "FormItemTemplate":
                  this.FormItemTemplateTextBox.Text = this.Server.HtmlDecode(str.StringText);
                  break;
              }
            }
          }
        }

        // The label is required only in the default language or when the selector offers no
        // locales; other languages may leave it empty.
        this.FormItemLabelValidator.Enabled = this.FormItemLocaleSelector.CurrentLocale == this.PortalSettings.DefaultLanguage || this.FormItemLocaleSelector.Count == 0;
        this.FormItemLabelRequired.Visible = this.FormItemLocaleSelector.CurrentLocale == this.PortalSettings.DefaultLanguage || this.FormItemLocaleSelector.Count == 0;
      }
    }

    protected void FormItemLocaleSelector_UpdateRequested(object sender, System.EventArgs e)
    {
      // Saves the current boxes before the selector moves on, so texts typed for one locale aren't
      // lost.
      var ctrl = (BabelFish.UI.LocaleSelector)sender;
      this.UpdateAquarium(ctrl.ProcessedLocale);
    }

    protected void FormItemLocaleSelector_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      var ctrl = (BabelFish.UI.LocaleSelector)sender;
      string value = string.Empty;

      // Only visible panels are filled; a locale with no stored text clears the box instead of
      // keeping the last locale's text.
      if (this.FormItemLabelPanel.Visible)
      {
        this.FormItemLabelTextBox.Text = this.Aquarium.TryGetValue("FormItemLabel." + ctrl.CurrentLocale, out value) ? value : string.Empty;
        this.FormItemLabelValidator.Enabled = ctrl.CurrentLocale == this.PortalSettings.DefaultLanguage;
        this.FormItemLabelRequired.Visible = ctrl.CurrentLocale == this.PortalSettings.DefaultLanguage;

        this.FormItemHelpTextTextBox.Text = this.Aquarium.TryGetValue("FormItemHelpText." + ctrl.CurrentLocale, out value) ? value : string.Empty;
      }

      // The picked type is used, because a new item hasn't stored its type yet.
      FormItemType formItemType = this.PickedFormItemType;
      if (this.FormItemValuesPanel.Visible)
      {
        if (formItemType == FormItemType.Label)
        {
          // Label values are decoded for display, matching the filtered form UpdateAquarium stores
          // for them.
          this.FormItemValuesTextBox.Text = this.Aquarium.TryGetValue("FormItemValue." + ctrl.CurrentLocale, out value) ? this.Server.HtmlDecode(value) : string.Empty;
        }
        else if (formItemType == FormItemType.Date && this.Aquarium.TryGetValue("FormItemValue." + ctrl.CurrentLocale, out value) && !string.IsNullOrEmpty(value))
        {
          // As in FormItemLocaleSelector_Load.
          this.FormItemValuesTextBox.Text = DateText(value);
        }
        else
        {
          this.FormItemValuesTextBox.Text = this.Aquarium.TryGetValue("FormItemValue." + ctrl.CurrentLocale, out value) ? value : string.Empty;
        }

        // Every type but Date uses the required validator when a value is needed in the default
        // language; Date uses the date validator instead.
        if (formItemType != FormItemType.Date)
        {
          this.FormItemValueValidator.Enabled = Helpers.ValueRequired(formItemType) && (this.FormItemLocaleSelector.CurrentLocale == this.PortalSettings.DefaultLanguage || this.FormItemLocaleSelector.Count == 0);
          this.FormItemValueRequired.Visible = Helpers.ValueRequired(formItemType) && (this.FormItemLocaleSelector.CurrentLocale == this.PortalSettings.DefaultLanguage || this.FormItemLocaleSelector.Count == 0);

          this.FormItemValueDateValidator.Enabled = false;
          this.FormItemValueDateValidator.Visible = false;
        }
        else
        {
          this.FormItemValueValidator.Enabled = false;
          this.FormItemValueRequired.Visible = false;

          this.FormItemValueDateValidator.Enabled = true;
          this.FormItemValueDateValidator.Visible = true;
        }
      }

      if (this.FormItemSelectedValuesPanel.Visible)
      {
        this.FormItemSelectedValuesTextBox.Text = this.Aquarium.TryGetValue("FormItemSelectedValue." + ctrl.CurrentLocale, out value) ? value : string.Empty;
      }

      // The template box is refreshed for every type, whether its panel shows or not.
      if (this.Aquarium.TryGetValue("FormItemTemplate." + ctrl.CurrentLocale, out value))
      {
        this.FormItemTemplateTextBox.Text = this.Server.HtmlDecode(value);
      }
      else
      {
        this.FormItemTemplateTextBox.Text = string.Empty;
      }
    }

    /// <summary>
    /// Registers once per page a script that puts the item's stored template into the template box;
    /// the link's URL then calls it.
    /// </summary>
    protected void ResetFormItemTemplateHyperLink_Load(object sender, System.EventArgs e)
    {
      var ctrl = (HyperLink)sender;
      if (!this.Page.ClientScript.IsClientScriptBlockRegistered("ResetFormItemTemplate"))
      {
        StringBuilder sb = new StringBuilder();
        sb.Append("function ResetFormItemTemplate_ClientClick() {");
        sb.Append("var itemTemplateTextBox = document.getElementById(\"");
        sb.Append(this.FormItemTemplateTextBox.ClientID);
        sb.Append("\");");
        sb.Append("itemTemplateTextBox.value = \"");
        // Quotes, line feeds and carriage returns are escaped for the JavaScript string literal,
        // so a"b becomes a\"b and a line break becomes \n.
        sb.Append(this.Server.HtmlDecode(this.FormItem.FormItemTemplate).Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r"));
        sb.Append("\";");
        sb.Append("}");
        this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "ResetFormItemTemplate", sb.ToString(), true);
      }

      ctrl.NavigateUrl = "javascript:ResetFormItemTemplate_ClientClick();";
    }

    /// <summary>
    /// Same as the reset link, but writes the module's default item template from the
    /// FormItemTemplate property.
    /// </summary>
    protected void SetDefaultFormItemTemplateHyperLink_Load(object sender, System.EventArgs e)
    {
      var ctrl = (HyperLink)sender;
      if (!this.Page.ClientScript.IsClientScriptBlockRegistered("SetDefaultFormItemTemplate"))
      {
        StringBuilder sb = new StringBuilder();
        sb.Append("function SetDefaultFormItemTemplate_ClientClick() {");
        sb.Append("var itemTemplateTextBox = document.getElementById(\"");
        sb.Append(this.FormItemTemplateTextBox.ClientID);
        sb.Append("\");");
        sb.Append("itemTemplateTextBox.value = \"");
        sb.Append(this.FormItemTemplate.Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r"));
        sb.Append("\";");
        sb.Append("}");
        this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "SetDefaultFormItemTemplate", sb.ToString(), true);
      }

      ctrl.NavigateUrl = "javascript:SetDefaultFormItemTemplate_ClientClick();";
    }

    /// <summary>
    /// Width and height only apply when the free "other" entry is on, the same rule Change_Type
    /// uses for the list types.
    /// </summary>
    protected void FormItemOtherCheckBox_CheckedChanged(object sender, System.EventArgs e)
    {
      var ctrl = (CheckBox)sender;
      this.FormItemWidthPanel.Visible = ctrl.Checked;
      this.FormItemHeightPanel.Visible = ctrl.Checked;
    }

    /// <summary>
    /// Server validators must pass and the item must belong to this module; new items always pass
    /// the ownership check.
    /// </summary>
    protected void UpdateButton_Click(object sender, EventArgs e)
    {
      if (this.Page.IsValid && this.IsFormItemOfModule())
      {
        try
        {
          this.FormItem.Locale = this.FormItemLocaleSelector.CurrentLocale;
          // Flushes the boxes of the current locale first, so texts just typed in the default
          // language count in the checks below.
          this.UpdateAquarium(this.FormItemLocaleSelector.CurrentLocale);

          string value;
          bool ok = true;

          if (this.FormItemLabelPanel.Visible)
          {
            // A missing key and an empty value both fail: editing "fr-FR" with no label for the
            // default "en-US" shows the error and saves nothing.
            bool exists = this.Aquarium.TryGetValue("FormItemLabel." + this.PortalSettings.DefaultLanguage, out value);
            if ((exists && string.IsNullOrEmpty(value)) || (!exists))
            {
              this.NoLabelForPortalDefaultErrorMessageLabel.Text = Localization.GetString("NoLabelForPortalDefaultErrorMessageLabel.Text", this.LocalResourceFile);
              this.NoLabelForPortalDefaultErrorMessageLabel.Visible = true;
              ok = false;
            }
          }

          // Uses the type picked in the list, which a new item has before it is stored.
          FormItemType formItemType = this.PickedFormItemType;
          // The value check applies only when the values panel shows and Helpers.ValueRequired
          // says the picked type needs a value.
          if (this.FormItemValuesPanel.Visible && Helpers.ValueRequired(formItemType))
          {
            bool exists = this.Aquarium.TryGetValue("FormItemValue." + this.PortalSettings.DefaultLanguage, out value);
            if ((exists && string.IsNullOrEmpty(value)) || (!exists))
            {
              this.NoValueForPortalDefaultErrorMessageLabel.Text = Localization.GetString("NoValueForPortalDefaultErrorMessageLabel.Text", this.LocalResourceFile);
              this.NoValueForPortalDefaultErrorMessageLabel.Visible = true;
              ok = false;
            }
          }

          // Either failed check leaves the page open with its error labels; only a full pass saves
          // and leaves.
          if (ok)
          {
            this.UpdateValues();
            this.Response.Redirect(Globals.NavigateURL(), false);
          }
        }
        catch (Exception ex)
        {
          Exceptions.ProcessModuleLoadException(this, ex);
        }
      }
    }

    protected void CancelButton_Click(object sender, EventArgs e)
    {
      try
      {
        // Passing false lets the request finish without aborting the thread, so the rest of the
        // page lifecycle still runs after the redirect is set.
        this.Response.Redirect(Globals.NavigateURL(), false);
      }
      catch (Exception ex)
      {
        Exceptions.ProcessModuleLoadException(this, ex);
      }
    }

    protected void DeleteButton_Click(object sender, EventArgs e)
    {
      try
      {
        // A new item has nothing to drop, so it only redirects; a stored item from another module
        // is never dropped.
        if (this.FormItem.FormItemID > 0 && this.IsFormItemOfModule())
        {
          this.Controller.Drop(this.FormItem.FormItemID);
        }

        this.Response.Redirect(Globals.NavigateURL(), false);
      }
      catch (Exception ex)
      {
        Exceptions.ProcessModuleLoadException(this, ex);
      }
    }

    protected void MoveTop_Click(object sender, EventArgs e)
    {
      // Bounds are checked again on the server, so a click from a stale page on the first item
      // changes nothing.
      if (this.IsFormItemOfModule() && this.FormItemIndex > 0)
      {
        this.Controller.MoveTop(this.FormItem.FormItemID);
      }

      this.Response.Redirect(Globals.NavigateURL(), false);
    }

    protected void MoveUp_Click(object sender, EventArgs e)
    {
      if (this.IsFormItemOfModule() && this.FormItemIndex > 0)
      {
        // Moves the item one place toward the top; MoveDn passes 1 for one place toward the
        // bottom.
        this.Controller.Move(this.FormItem.FormItemID, -1);
      }

      this.Response.Redirect(Globals.NavigateURL(), false);
    }

    protected void MoveDn_Click(object sender, EventArgs e)
    {
      if (this.IsFormItemOfModule() && this.FormItemIndex < this.FormItems.Count - 1)
      {
        this.Controller.Move(this.FormItem.FormItemID, 1);
      }

      this.Response.Redirect(Globals.NavigateURL(), false);
    }

    protected void MoveBottom_Click(object sender, EventArgs e)
    {
      if (this.IsFormItemOfModule() && this.FormItemIndex < this.FormItems.Count - 1)
      {
        this.Controller.MoveBottom(this.FormItem.FormItemID);
      }

      this.Response.Redirect(Globals.NavigateURL(), false);
    }
    #endregion
    #region ===== Helpers ===================================================
    //
    // Diverse Helfer
    //
    /// <summary>
    /// The type picked in the list, which a new item has before it is stored. The list values are
    /// the enum's integer values, and the type is looked up by position as value - 1. This holds
    /// only while the FormItemType members are numbered 1, 2, 3 and so on in declaration order;
    /// value 3 picks the third member.
    /// </summary>
    private FormItemType PickedFormItemType
    {
      get { return (FormItemType)Enum.GetValues(typeof(FormItemType)).GetValue(Convert.ToInt32(this.FormItemTypeList.SelectedValue) - 1); }
    }

    /// <summary>
    /// Stored dates are DateTime.ToBinary values written as decimal text; this shows them as a
    /// short date in the current culture, and text that isn't such a number, e.g. "abc", comes back
    /// unchanged.
    /// </summary>
    private static string DateText(string stored)
    {
      try
      {
        return DateTime.FromBinary(Convert.ToInt64(stored)).ToString("d");
      }
      catch
      {
        return stored;
      }
    }

    /// <summary>
    /// True for a new item (ID 0 or less) or for a stored item of this portal and module; the save,
    /// delete and move handlers all require it.
    /// </summary>
    private bool IsFormItemOfModule()
    {
      return this.FormItem.FormItemID <= 0 || (this.FormItem.PortalID == this.PortalId && this.FormItem.ModuleID == this.ModuleId);
    }

    /// <summary>
    /// Fills validator messages and required-marker texts from the control's local resource file.
    /// </summary>
    protected void Get_Texts()
    {
      this.FormItemLabelValidator.ErrorMessage = Localization.GetString("FormItemLabelValidator.ErrorMessage", this.LocalResourceFile);
      this.FormItemLabelRequired.AlternateText = Localization.GetString("FormItemLabelRequired.AlternateText", this.LocalResourceFile);
      this.FormItemValueValidator.ErrorMessage = Localization.GetString("FormItemValueValidator.ErrorMessage", this.LocalResourceFile);
      this.FormItemValueDateValidator.InvalidErrorMessage = Localization.GetString("FormItemValueDateValidator.InvalidErrorMessage", this.LocalResourceFile);
      this.FormItemValueDateValidator.RequiredErrorMessage = Localization.GetString("FormItemValueDateValidator.RequiredErrorMessage", this.LocalResourceFile);
      this.FormItemValueRequired.AlternateText = Localization.GetString("FormItemValueRequired.AlternateText", this.LocalResourceFile);
      this.FormItemWidthTextBoxValidator.ErrorMessage = Localization.GetString("FormItemWidthTextBoxValidator.ErrorMessage", this.LocalResourceFile);
      this.FormItemHeightTextBoxValidator.ErrorMessage = Localization.GetString("FormItemHeightTextBoxValidator.ErrorMessage", this.LocalResourceFile);
    }

    /// <summary>
    /// Hides every optional panel and validator, then shows the ones the picked type uses, so no
    /// panel from a previous type stays visible.
    /// </summary>
    protected void Change_Type()
    {
      this.FormItemLabelPanel.Visible = false;
      this.FormItemHelpTextPanel.Visible = false;
      this.FormItemValuesPanel.Visible = false;
      this.FormItemValueRequired.Visible = false;
      this.FormItemValueValidator.Visible = false;
      this.FormItemValueValidator.Enabled = false;
      this.FormItemValueDateValidator.Visible = false;
      this.FormItemValueDateValidator.Enabled = false;
      this.FormItemSelectedValuesPanel.Visible = false;
      this.FormItemWidthPanel.Visible = false;
      this.FormItemHeightPanel.Visible = false;
      this.FormItemRepeatColumnsPanel.Visible = false;
      this.RequiredPanel.Visible = false;
      this.FormItemLinkTargetPanel.Visible = false;
      this.ValidationExpressionPanel.Visible = false;
      this.FormItemOtherPanel.Visible = false;
      // Reset because SendTo switches the values caption to its own resource key.
      this.FormItemValuesLabel.ResourceKey = "FormItemValuesLabel";

      FormItemType formItemType = this.PickedFormItemType;

      switch (formItemType)
      {
        case FormItemType.TextBox:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          // The values box switches between single and multi-line per type; multi-line types set a
          // fixed height.
          this.FormItemValuesTextBox.TextMode = TextBoxMode.SingleLine;
          this.FormItemWidthPanel.Visible = true;
          this.RequiredPanel.Visible = true;
          this.ValidationExpressionPanel.Visible = true;
          break;

        case FormItemType.TextArea:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          this.FormItemValuesTextBox.TextMode = TextBoxMode.MultiLine;
          this.FormItemValuesTextBox.Height = Unit.Parse("150px");
          this.FormItemWidthPanel.Visible = true;
          this.RequiredPanel.Visible = true;
          this.FormItemHeightPanel.Visible = true;
          break;

        case FormItemType.DropDownList:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          this.FormItemValuesTextBox.TextMode = TextBoxMode.MultiLine;
          this.FormItemValuesTextBox.Height = Unit.Parse("150px");
          this.FormItemSelectedValuesPanel.Visible = true;
          this.FormItemOtherPanel.Visible = true;
          // List types show width and height only while the "other" checkbox is ticked.
          this.FormItemWidthPanel.Visible = this.FormItemOtherCheckBox.Checked;
          this.FormItemHeightPanel.Visible = this.FormItemOtherCheckBox.Checked;
          break;

        case FormItemType.MultipleSelect:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          this.FormItemValuesTextBox.TextMode = TextBoxMode.MultiLine;
          this.FormItemValuesTextBox.Height = Unit.Parse("150px");
          this.FormItemSelectedValuesPanel.Visible = true;
          this.RequiredPanel.Visible = true;
          this.FormItemRepeatColumnsPanel.Visible = true;
          this.FormItemOtherPanel.Visible = true;
          this.FormItemWidthPanel.Visible = this.FormItemOtherCheckBox.Checked;
          this.FormItemHeightPanel.Visible = this.FormItemOtherCheckBox.Checked;
          this.FormItemSelectedValuesTextBox.TextMode = TextBoxMode.MultiLine;
          this.FormItemSelectedValuesTextBox.Height = Unit.Parse("75px");
          break;

        case FormItemType.Checkbox:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          this.FormItemValuesTextBox.TextMode = TextBoxMode.SingleLine;
          this.RequiredPanel.Visible = true;
          break;

        case FormItemType.Label:
          this.FormItemValuesPanel.Visible = true;
          this.FormItemValuesTextBox.TextMode = TextBoxMode.MultiLine;
          this.FormItemValuesTextBox.Height = Unit.Parse("150px");
          break;

        case FormItemType.RadioButtonList:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          this.FormItemValuesTextBox.TextMode = TextBoxMode.MultiLine;
          this.FormItemValuesTextBox.Height = Unit.Parse("150px");
          this.FormItemSelectedValuesPanel.Visible = true;
          this.RequiredPanel.Visible = true;
          this.FormItemRepeatColumnsPanel.Visible = true;
          this.FormItemOtherPanel.Visible = true;
          this.FormItemWidthPanel.Visible = this.FormItemOtherCheckBox.Checked;
          this.FormItemHeightPanel.Visible = this.FormItemOtherCheckBox.Checked;
          break;

        case FormItemType.EMailAddress:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          this.FormItemWidthPanel.Visible = true;
          this.RequiredPanel.Visible = true;
          this.ValidationExpressionPanel.Visible = true;
          break;

        case FormItemType.WebSite:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemWidthPanel.Visible = true;
          this.FormItemLinkTargetPanel.Visible = true;
          this.RequiredPanel.Visible = true;
          this.ValidationExpressionPanel.Visible = true;
          break;

        case FormItemType.Date:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          this.FormItemValuesTextBox.TextMode = TextBoxMode.SingleLine;
          this.RequiredPanel.Visible = true;
          break;

        case FormItemType.SendTo:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          this.FormItemSelectedValuesPanel.Visible = true;
          this.FormItemValuesTextBox.TextMode = TextBoxMode.MultiLine;
          this.FormItemValuesLabel.ResourceKey = "FormItemSendToValuesLabel";
          break;

        case FormItemType.FileUpload:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.RequiredPanel.Visible = true;
          break;

        case FormItemType.SendCopy:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemHelpTextPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          break;

        case FormItemType.Hidden:
          this.FormItemLabelPanel.Visible = true;
          this.FormItemValuesPanel.Visible = true;
          this.FormItemValuesTextBox.TextMode = TextBoxMode.SingleLine;
          break;
      }

      // The common section shows when any of its panels does; a Label item, which shows only the
      // values panel, hides it.
      this.CommonPropertiesPanel.Visible = this.FormItemWidthPanel.Visible || this.FormItemHeightPanel.Visible || this.FormItemRepeatColumnsPanel.Visible ||
                                           this.RequiredPanel.Visible || this.FormItemLinkTargetPanel.Visible || this.ValidationExpressionPanel.Visible || this.FormItemOtherPanel.Visible;

      this.FormItemValueValidator.Enabled = Helpers.ValueRequired(formItemType) || (this.FormItemLocaleSelector.CurrentLocale == this.PortalSettings.DefaultLanguage || this.FormItemLocaleSelector.Count == 0);
      // The label is required when its panel shows, in the default language or when there are no
      // languages to choose, as elsewhere.
      this.FormItemLabelValidator.Enabled = this.FormItemLabelPanel.Visible && (this.FormItemLocaleSelector.CurrentLocale == this.PortalSettings.DefaultLanguage || this.FormItemLocaleSelector.Count == 0);

      // The final state for all types but Date: the value validator and marker show only when a
      // value is needed and the locale is the default or there are none; Date swaps in the date
      // validator.
      if (formItemType != FormItemType.Date)
      {
        this.FormItemValueValidator.Enabled = Helpers.ValueRequired(formItemType) && (this.FormItemLocaleSelector.CurrentLocale == this.PortalSettings.DefaultLanguage || this.FormItemLocaleSelector.Count == 0);
        this.FormItemValueValidator.Visible = Helpers.ValueRequired(formItemType) && (this.FormItemLocaleSelector.CurrentLocale == this.PortalSettings.DefaultLanguage || this.FormItemLocaleSelector.Count == 0);
        this.FormItemValueRequired.Visible = Helpers.ValueRequired(formItemType) && (this.FormItemLocaleSelector.CurrentLocale == this.PortalSettings.DefaultLanguage || this.FormItemLocaleSelector.Count == 0);

        this.FormItemValueDateValidator.Enabled = false;
        this.FormItemValueDateValidator.Visible = false;
      }
      else
      {
        this.FormItemValueValidator.Enabled = false;
        this.FormItemValueValidator.Visible = false;
        this.FormItemValueRequired.Visible = false;

        this.FormItemValueDateValidator.Enabled = true;
        this.FormItemValueDateValidator.Visible = true;
      }
    }

    /// <summary>
    /// Binds the type list with the enum's integer values as keys and captions "FormItemType." plus
    /// the member name from the shared resource file; GetNames and GetValues list members in the
    /// same order.
    /// </summary>
    protected void CreateFormTypeEntries()
    {
      var enumNames = Enum.GetNames(typeof(FormItemType));
      var result = new Dictionary<int, string>();
      for (var i = 0; i < enumNames.Length; i++)
      {
        result.Add(Convert.ToInt32(Enum.GetValues(typeof(FormItemType)).GetValue(i)), Localization.GetString("FormItemType." + enumNames[i], this.SharedResourceFile));
      }

      this.FormItemTypeList.DataSource = result;
      // "value" and "key" name the KeyValuePair properties; DataBinder finds them without regard
      // to case.
      this.FormItemTypeList.DataTextField = "value";
      this.FormItemTypeList.DataValueField = "key";
      this.FormItemTypeList.DataBind();
    }

    /// <summary>
    /// Same binding as the type list, for link targets with captions "LinkTarget." plus the member
    /// name.
    /// </summary>
    protected void CreateLinkTargets()
    {
      var enumNames = Enum.GetNames(typeof(LinkTarget));
      var result = new Dictionary<int, string>();
      for (var i = 0; i < enumNames.Length; i++)
      {
        result.Add(Convert.ToInt32(Enum.GetValues(typeof(LinkTarget)).GetValue(i)), Localization.GetString("LinkTarget." + enumNames[i], this.SharedResourceFile));
      }

      this.FormItemLinkTargetDropDownList.DataSource = result;
      this.FormItemLinkTargetDropDownList.DataTextField = "value";
      this.FormItemLinkTargetDropDownList.DataValueField = "key";
      this.FormItemLinkTargetDropDownList.DataBind();
    }

    /// <summary>
    /// Copies the visible fields into FormItem and stores it; Convert.ToInt32 throws on text such
    /// as "12px", which UpdateButton_Click catches before anything is saved.
    /// </summary>
    protected void UpdateValues()
    {
      this.FormItem.FormItemType = this.PickedFormItemType;

      // A hidden panel or an empty box stores null, so a value from another type doesn't linger.
      if (this.FormItemWidthPanel.Visible && !string.IsNullOrEmpty(this.FormItemWidthTextBox.Text))
      {
        this.FormItem.Width = Convert.ToInt32(this.FormItemWidthTextBox.Text);
      }
      else
      {
        this.FormItem.Width = null;
      }

      if (this.FormItemHeightPanel.Visible && !string.IsNullOrEmpty(this.FormItemHeightTextBox.Text))
      {
        this.FormItem.Height = Convert.ToInt32(this.FormItemHeightTextBox.Text);
      }
      else
      {
        this.FormItem.Height = null;
      }

      if (this.FormItemRepeatColumnsPanel.Visible && !string.IsNullOrEmpty(this.FormItemRepeatColumnsTextBox.Text))
      {
        this.FormItem.FormItemRepeatColumns = Convert.ToInt32(this.FormItemRepeatColumnsTextBox.Text);
      }
      else
      {
        this.FormItem.FormItemRepeatColumns = null;
      }

      // Required and Other keep their stored values when their panels are hidden.
      if (this.RequiredPanel.Visible)
      {
        this.FormItem.FormItemRequired = this.RequiredCheckBox.Checked;
      }

      if (this.FormItemOtherPanel.Visible)
      {
        this.FormItem.FormItemOther = this.FormItemOtherCheckBox.Checked;
      }

      if (this.FormItemLinkTargetPanel.Visible)
      {
        // Picks the link target by position, so value 2 picks the second LinkTarget member.
        this.FormItem.FormItemLinkTarget = (LinkTarget)Enum.GetValues(typeof(LinkTarget)).GetValue(Convert.ToInt32(this.FormItemLinkTargetDropDownList.SelectedValue) - 1);
      }

      // The expression is cleared when the type doesn't show it.
      if (this.ValidationExpressionPanel.Visible)
      {
        this.FormItem.ValidationExpression = this.ValidationExpressionTextBox.Text;
      }
      else
      {
        this.FormItem.ValidationExpression = string.Empty;
      }

      // ID 0 means a new item; both calls receive the texts of all locales in Aquarium.
      if (this.FormItem.FormItemID == 0)
      {
        this.Controller.Add(this.FormItem, this.Aquarium);
      }
      else
      {
        this.Controller.Change(this.FormItem, this.Aquarium);
      }
    }

    /// <summary>
    /// Writes the visible boxes into Aquarium under the given locale, replacing an existing entry
    /// or adding one; labels, help texts, selected values and most values have tags stripped and
    /// are trimmed.
    /// </summary>
    protected void UpdateAquarium(string locale)
    {
      string value;
      // The type picked in the list, which a new item has not stored yet.
      FormItemType formItemType = this.PickedFormItemType;

      if (this.FormItemLabelPanel.Visible)
      {
        if (this.Aquarium.TryGetValue("FormItemLabel." + locale, out value))
        {
          this.Aquarium["FormItemLabel." + locale] = HtmlUtils.StripTags(this.FormItemLabelTextBox.Text, false).Trim();
        }
        else
        {
          this.Aquarium.Add("FormItemLabel." + locale, HtmlUtils.StripTags(this.FormItemLabelTextBox.Text, false).Trim());
        }

        if (this.Aquarium.TryGetValue("FormItemHelpText." + locale, out value))
        {
          this.Aquarium["FormItemHelpText." + locale] = HtmlUtils.StripTags(this.FormItemHelpTextTextBox.Text, false).Trim();
        }
        else
        {
          this.Aquarium.Add("FormItemHelpText." + locale, HtmlUtils.StripTags(this.FormItemHelpTextTextBox.Text, false).Trim());
        }
      }

      if (this.FormItemValuesPanel.Visible)
      {
        if (this.Aquarium.TryGetValue("FormItemValue." + locale, out value))
        {
          // Label values and the template go through PortalSecurity.InputFilter with NoMarkup
          // instead of tag stripping.
          switch (formItemType)
          {
            case FormItemType.Label:
              this.Aquarium["FormItemValue." + locale] = this.PortalSecurity.InputFilter(this.FormItemValuesTextBox.Text, PortalSecurity.FilterFlag.NoMarkup).Trim();
              break;

            case FormItemType.Date:
              if (string.IsNullOrEmpty(this.FormItemValuesTextBox.Text))
              {
                this.Aquarium["FormItemValue." + locale] = string.Empty;
              }
              else
              {
                try
                {
                  // The date is parsed in the current culture and stored as a ToBinary value; a
                  // parse failure is logged and the old value stays.
                  this.Aquarium["FormItemValue." + locale] = DateTime.Parse(this.FormItemValuesTextBox.Text).ToBinary().ToString();
                }
                catch (Exception ex)
                {
                  Exceptions.LogException(ex);
                }
              }
              break;

            default:
              this.Aquarium["FormItemValue." + locale] = HtmlUtils.StripTags(this.FormItemValuesTextBox.Text, false).Trim();
              break;
          }
        }
        else
        {
          switch (formItemType)
          {
            case FormItemType.Label:
              this.Aquarium.Add("FormItemValue." + locale, this.PortalSecurity.InputFilter(this.FormItemValuesTextBox.Text.Trim(), PortalSecurity.FilterFlag.NoMarkup));
              break;

            case FormItemType.Date:
              if (string.IsNullOrEmpty(this.FormItemValuesTextBox.Text))
              {
                // The indexer adds the key when it is absent, so an empty date still records an
                // empty value for this locale.
                this.Aquarium["FormItemValue." + locale] = string.Empty;
              }
              else
              {
                try
                {
                  // On a parse failure the exception is logged and no value is added for this
                  // locale.
                  this.Aquarium.Add("FormItemValue." + locale, DateTime.Parse(this.FormItemValuesTextBox.Text).ToBinary().ToString());
                }
                catch (Exception ex)
                {
                  Exceptions.LogException(ex);
                }
              }
              break;

            default:
              this.Aquarium.Add("FormItemValue." + locale, HtmlUtils.StripTags(this.FormItemValuesTextBox.Text, false).Trim());
              break;
          }
        }
      }

      if (this.FormItemSelectedValuesPanel.Visible)
      {
        if (this.Aquarium.TryGetValue("FormItemSelectedValue." + locale, out value))
        {
          this.Aquarium["FormItemSelectedValue." + locale] = HtmlUtils.StripTags(this.FormItemSelectedValuesTextBox.Text, false).Trim();
        }
        else
        {
          this.Aquarium.Add("FormItemSelectedValue." + locale, HtmlUtils.StripTags(this.FormItemSelectedValuesTextBox.Text, false).Trim());
        }
      }

      // The template is saved for every type, whether its panel shows or not.
      if (this.Aquarium.TryGetValue("FormItemTemplate." + locale, out value))
      {
        this.Aquarium["FormItemTemplate." + locale] = this.PortalSecurity.InputFilter(this.FormItemTemplateTextBox.Text, PortalSecurity.FilterFlag.NoMarkup).Trim();
      }
      else
      {
        this.Aquarium.Add("FormItemTemplate." + locale, this.PortalSecurity.InputFilter(this.FormItemTemplateTextBox.Text, PortalSecurity.FilterFlag.NoMarkup).Trim());
      }
    }
    #endregion
  }
}
