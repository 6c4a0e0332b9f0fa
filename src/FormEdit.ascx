<%@ Control Language="C#" AutoEventWireup="true" Inherits="belverex.DNN.Modules.Form.UI.FormEdit" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="Stubs" %>
<%@ Register TagPrefix="dnnw" Namespace="DotNetNuke.UI.WebControls" Assembly="Stubs" %>
<%@ Register TagPrefix="bf" Namespace="belverex.DNN.Modules.BabelFish.UI" Assembly="Stubs" %>
<%@ Register TagPrefix="bv" Namespace="belverex.UI.WebControls.Validators" Assembly="Stubs" %>
<asp:ValidationSummary ID="FormItemValidation" runat="server" CssClass="NormalRed" EnableClientScript="false" />
<p>
  <dnn:LabelControl ID="FormItemTypeLabel" runat="server" ResourceKey="FormItemTypeLabel" ControlName="FormItemTypeList" />
  <asp:DropDownList ID="FormItemTypeList" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="FormItemTypeList_SelectedIndexChanged" />
</p>
<dnn:SectionHeadControl ID="LocalizablePropertiesHead" runat="server" ResourceKey="LocalizablePropertiesHead" Section="MLPanel" />
<div id="MLPanel" runat="server">
  <bf:LocaleSelector ID="FormItemLocaleSelector" runat="server" />
  <asp:Panel ID="FormItemLabelPanel" runat="server">
    <dnn:LabelControl ID="FormItemLabelLabel" runat="server" ResourceKey="FormItemLabelLabel" ControlName="FormItemLabelTextBox" />
    <asp:TextBox ID="FormItemLabelTextBox" runat="server" Columns="50" />
    <asp:Image ID="FormItemLabelRequired" runat="server" ImageUrl="~/images/required.gif" />
    <asp:RequiredFieldValidator ID="FormItemLabelValidator" runat="server" ControlToValidate="FormItemLabelTextBox" Display="Dynamic" Text="*" EnableClientScript="false" />
    <asp:Label ID="NoLabelForPortalDefaultErrorMessageLabel" runat="server" CssClass="NormalRed" Visible="false" EnableViewState="false" />
  </asp:Panel>
  <asp:Panel ID="FormItemHelpTextPanel" runat="server">
    <dnn:LabelControl ID="FormItemHelpTextLabel" runat="server" ResourceKey="FormItemHelpTextLabel" ControlName="FormItemHelpTextTextBox" />
    <asp:TextBox ID="FormItemHelpTextTextBox" runat="server" Columns="50" />
  </asp:Panel>
  <asp:Panel ID="FormItemValuesPanel" runat="server">
    <dnn:LabelControl ID="FormItemValuesLabel" runat="server" ResourceKey="FormItemValuesLabel" ControlName="FormItemValuesTextBox" />
    <asp:TextBox ID="FormItemValuesTextBox" runat="server" Columns="50" />
    <asp:Image ID="FormItemValueRequired" runat="server" ImageUrl="~/images/required.gif" />
    <asp:RequiredFieldValidator ID="FormItemValueValidator" runat="server" ControlToValidate="FormItemValuesTextBox" Display="Dynamic" Text="*" EnableClientScript="false" />
    <bv:DateValidator ID="FormItemValueDateValidator" runat="server" ControlToValidate="FormItemValuesTextBox" Display="Dynamic" Text="*" EnableClientScript="false" />
    <asp:Label ID="NoValueForPortalDefaultErrorMessageLabel" runat="server" CssClass="NormalRed" Visible="false" EnableViewState="false" />
  </asp:Panel>
  <asp:Panel ID="FormItemSelectedValuesPanel" runat="server">
    <dnn:LabelControl ID="FormItemSelectedValuesLabel" runat="server" ResourceKey="FormItemSelectedValuesLabel" ControlName="FormItemSelectedValuesTextBox" />
    <asp:TextBox ID="FormItemSelectedValuesTextBox" runat="server" Columns="50" />
  </asp:Panel>
  <asp:Panel ID="FormItemTemplatePanel" runat="server">
    <dnn:LabelControl ID="FormItemTemplateLabel" runat="server" ResourceKey="FormItemTemplateLabel" ControlName="FormItemTemplateTextBox" />
    <asp:TextBox ID="FormItemTemplateTextBox" runat="server" TextMode="MultiLine" Rows="4" Columns="50" />
    <asp:HyperLink ID="ResetFormItemTemplateHyperLink" runat="server" Text="Reset" OnLoad="ResetFormItemTemplateHyperLink_Load" />
    <asp:HyperLink ID="SetDefaultFormItemTemplate" runat="server" Text="Default" OnLoad="SetDefaultFormItemTemplateHyperLink_Load" />
  </asp:Panel>
</div>
<asp:Panel ID="CommonPropertiesPanel" runat="server">
  <dnn:SectionHeadControl ID="OtherPropertiesHead" runat="server" ResourceKey="OtherPropertiesHead" Section="FormPropertiesPanel" />
  <div id="FormPropertiesPanel" runat="server">
    <asp:Panel ID="FormItemOtherPanel" runat="server">
      <dnn:LabelControl ID="FormItemOtherLabel" runat="server" ResourceKey="FormItemOtherLabel" ControlName="FormItemOtherCheckBox" />
      <asp:CheckBox ID="FormItemOtherCheckBox" runat="server" AutoPostBack="true" OnCheckedChanged="FormItemOtherCheckBox_CheckedChanged" />
    </asp:Panel>
    <asp:Panel ID="FormItemWidthPanel" runat="server">
      <dnn:LabelControl ID="FormItemWidthLabel" runat="server" ResourceKey="FormItemWidthLabel" ControlName="FormItemWidthTextBox" />
      <asp:TextBox ID="FormItemWidthTextBox" runat="server" Columns="5" />
      <asp:CompareValidator ID="FormItemWidthTextBoxValidator" runat="server" ControlToValidate="FormItemWidthTextBox" Operator="DataTypeCheck" Type="Integer" Display="Dynamic" Text="*" EnableClientScript="false" />
    </asp:Panel>
    <asp:Panel ID="FormItemHeightPanel" runat="server">
      <dnn:LabelControl ID="FormItemHeightLabel" runat="server" ResourceKey="FormItemHeightLabel" ControlName="FormItemHeightTextBox" />
      <asp:TextBox ID="FormItemHeightTextBox" runat="server" Columns="5" />
      <asp:CompareValidator ID="FormItemHeightTextBoxValidator" runat="server" ControlToValidate="FormItemHeightTextBox" Operator="DataTypeCheck" Type="Integer" Display="Dynamic" Text="*" EnableClientScript="false" />
    </asp:Panel>
    <asp:Panel ID="FormItemRepeatColumnsPanel" runat="server">
      <dnn:LabelControl ID="FormItemRepeatColumnsLabel" runat="server" ResourceKey="FormItemRepeatColumnsLabel" ControlName="FormItemRepeatColumnsTextBox" />
      <asp:TextBox ID="FormItemRepeatColumnsTextBox" runat="server" Columns="5" />
    </asp:Panel>
    <asp:Panel ID="RequiredPanel" runat="server">
      <dnn:LabelControl ID="RequiredLabel" runat="server" ResourceKey="RequiredLabel" ControlName="RequiredCheckBox" />
      <asp:CheckBox ID="RequiredCheckBox" runat="server" />
    </asp:Panel>
    <asp:Panel ID="FormItemLinkTargetPanel" runat="server">
      <dnn:LabelControl ID="FormItemLinkTargetLabel" runat="server" ResourceKey="FormItemLinkTargetLabel" ControlName="FormItemLinkTargetDropDownList" />
      <asp:DropDownList ID="FormItemLinkTargetDropDownList" runat="server" />
    </asp:Panel>
    <asp:Panel ID="ValidationExpressionPanel" runat="server">
      <dnn:LabelControl ID="ValidationExpressionLabel" runat="server" ResourceKey="ValidationExpressionLabel" ControlName="ValidationExpressionTextBox" />
      <asp:TextBox ID="ValidationExpressionTextBox" runat="server" Columns="50" />
    </asp:Panel>
  </div>
</asp:Panel>
<asp:Panel ID="MovePanel" runat="server">
  <dnnw:CommandButton ID="MoveTop" runat="server" ResourceKey="MoveTop" CausesValidation="false" />
  <dnnw:CommandButton ID="MoveUp" runat="server" ResourceKey="MoveUp" CausesValidation="false" />
  <dnnw:CommandButton ID="MoveDn" runat="server" ResourceKey="MoveDn" CausesValidation="false" />
  <dnnw:CommandButton ID="MoveBottom" runat="server" ResourceKey="MoveBottom" CausesValidation="false" />
</asp:Panel>
<p>
  <dnnw:CommandButton ID="UpdateButton" runat="server" ResourceKey="cmdUpdate" />
  <dnnw:CommandButton ID="CancelButton" runat="server" ResourceKey="cmdCancel" CausesValidation="false" />
  <dnnw:CommandButton ID="DeleteButton" runat="server" ResourceKey="cmdDelete" ImageUrl="~/images/delete.gif" CausesValidation="false" />
</p>
