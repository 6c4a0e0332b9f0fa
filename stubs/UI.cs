// Stand-in for DotNetNuke (the host): its label, section head and command button controls, plain
// server controls that show the text their ResourceKey names in the module's resource file.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;

namespace DotNetNuke.UI.UserControls
{
    /// <summary>
    /// The DotNetNuke label control also shows a help icon with the text stored under ResourceKey +
    /// ".Help"; this stub writes only the label text, so help text is never rendered here.
    /// </summary>
    public class LabelControl : WebControl
    {
        public string ResourceKey { get; set; }
        public string ControlName { get; set; }
        public string Text { get; set; }

        internal static string Localize(Control control, string resourceKey, string fallback)
        {
            for (Control c = control.Parent; c != null; c = c.Parent)
                if (c is PortalModuleBase module && !string.IsNullOrEmpty(resourceKey))
                    return Localization.GetString(resourceKey + ".Text", module.LocalResourceFile) ?? fallback;
            return fallback;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var target = string.IsNullOrEmpty(ControlName) ? null : NamingContainer.FindControl(ControlName);
            writer.Write("<label class=\"SubHead\"" + (target == null ? "" : " for=\"" + target.ClientID + "\"") + ">");
            writer.Write(HttpUtility.HtmlEncode(Localize(this, ResourceKey, Text)));
            writer.Write("</label>");
        }
    }

    public class SectionHeadControl : WebControl
    {
        public string ResourceKey { get; set; }
        public string Section { get; set; }
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<h3 class=\"Head\">" + HttpUtility.HtmlEncode(LabelControl.Localize(this, ResourceKey, Text)) + "</h3>");
        }
    }
}

namespace DotNetNuke.UI.WebControls
{
    /// <summary>An image button (Controls[0]) and a link button (Controls[2]); either raises Click.</summary>
    public class CommandButton : CompositeControl
    {
        public event EventHandler Click;

        public string ResourceKey { get; set; }
        public string ImageUrl { get; set; }
        public string Text { get; set; }
        public bool CausesValidation { get; set; } = true;

        protected override void CreateChildControls()
        {
            var image = new ImageButton { ID = "icon", ImageUrl = ImageUrl, CausesValidation = CausesValidation };
            var link = new LinkButton { ID = "link", CausesValidation = CausesValidation };
            image.Click += (s, e) => Click?.Invoke(this, e);
            link.Click += (s, e) => Click?.Invoke(this, e);
            Controls.Add(image);
            Controls.Add(new LiteralControl("&nbsp;"));
            Controls.Add(link);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            var link = (LinkButton)Controls[2];
            link.Text = HttpUtility.HtmlEncode(UserControls.LabelControl.Localize(this, ResourceKey, Text));
            link.Enabled = ((ImageButton)Controls[0]).Enabled = Enabled;
            Controls[0].Visible = !string.IsNullOrEmpty(ImageUrl);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderChildren(writer);
        }
    }
}
