<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Import Namespace="System.Text" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="belverex.DNN.Modules.Form.Business" %>
<script runat="server">
    // The host's tab page: ?tabid=N lists the form modules on the tab with their items;
    // &mid=M&ctl=Edit[&FormItemID=I] loads the module's edit control with its module context.
    protected void Page_Init(object sender, EventArgs e)
    {
        int tabId = Convert.ToInt32(Request.QueryString["tabid"] ?? "1");
        var modules = new ModuleController();
        if (Request.QueryString["ctl"] == "Edit")
        {
            var module = (PortalModuleBase)LoadControl("~/DesktopModules/dorlaBex/FormEdit.ascx");
            module.ID = "FormEdit";
            module.ModuleConfiguration = modules.GetModule(Convert.ToInt32(Request.QueryString["mid"]), tabId, true);
            Pane.Controls.Add(module);
            return;
        }
        foreach (ModuleInfo module in modules.GetModulesByDefinition(DotNetNuke.Entities.Portals.PortalController.Instance.GetCurrentPortalSettings().PortalId, "belverex Form"))
        {
            if (module.TabID != tabId) continue;
            string edit = "Default.aspx?tabid=" + tabId + "&mid=" + module.ModuleID + "&ctl=Edit";
            var html = new StringBuilder("<h2>Module " + module.ModuleID + "</h2><ol>");
            foreach (FormItemInfo item in new FormItemController().GetAll(module.ModuleID))
                html.AppendFormat("<li><a href=\"{0}&amp;FormItemID={1}\">{2}</a> ({3})</li>", HttpUtility.HtmlAttributeEncode(edit), item.FormItemID,
                    HttpUtility.HtmlEncode(item.FormItemLabel == "" ? item.FormItemValue : item.FormItemLabel), item.FormItemType);
            html.AppendFormat("</ol><a href=\"{0}\">Add item</a>", HttpUtility.HtmlAttributeEncode(edit));
            Pane.Controls.Add(new LiteralControl(html.ToString()));
        }
    }

    // Mono's list controls leave out the disabled mark of an item that IIS's ASP.NET renders.
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        MarkDisabled(this);
    }

    // Mono indents a text area's content with a tab that the browser would post back; no indent.
    protected override HtmlTextWriter CreateHtmlTextWriter(System.IO.TextWriter tw)
    {
        return new HtmlTextWriter(tw, string.Empty);
    }

    private static void MarkDisabled(Control control)
    {
        if (control is ListControl)
            foreach (ListItem item in ((ListControl)control).Items)
                if (!item.Enabled) item.Attributes["disabled"] = "disabled";
        foreach (Control child in control.Controls)
            MarkDisabled(child);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Form</title></head>
<body>
  <form id="Form" runat="server">
    <asp:PlaceHolder ID="Pane" runat="server" />
  </form>
</body>
</html>
