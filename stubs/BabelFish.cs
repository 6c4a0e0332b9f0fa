// Stand-in for belverex.DNN.Modules.BabelFish, the translation store: texts kept per portal,
// language, qualifier and key in its strings table (host.sql), and its locale selector control.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;

namespace belverex.DNN.Modules.BabelFish.Business
{
    [Serializable]
    public class BabelFishInfo
    {
        public int PortalID { get; set; }
        public string Locale { get; set; }
        public string Qualifier { get; set; }
        public string StringKey { get; set; }
        public string StringText { get; set; }
        public string DisplayValue { get { return StringText; } }
    }

    public class BabelFishController
    {
        private const string Columns = "SELECT portalid, locale, qualifier, stringkey, stringtext FROM babelfish ";

        private static List<BabelFishInfo> Read(string sql, params object[] values)
        {
            return Host.Query(Columns + sql, values).Select(r => new BabelFishInfo
            {
                PortalID = (int)r[0], Locale = (string)r[1], Qualifier = (string)r[2], StringKey = (string)r[3], StringText = r[4] as string
            }).ToList();
        }

        /// <summary>Null where no text is stored.</summary>
        public BabelFishInfo GetString(int portalId, string locale, string qualifier, string stringKey)
        {
            return Read("WHERE portalid = @p0 AND locale = @p1 AND qualifier = @p2 AND stringkey = @p3", portalId, locale, qualifier, stringKey).FirstOrDefault();
        }

        public List<BabelFishInfo> GetStrings(int portalId, string qualifier)
        {
            return GetStrings(portalId, qualifier, true);
        }

        /// <summary>All texts of a qualifier in every language. There is no cache to use or bypass.</summary>
        public List<BabelFishInfo> GetStrings(int portalId, string qualifier, bool useCache)
        {
            return Read("WHERE portalid = @p0 AND qualifier = @p1 ORDER BY stringkey, locale", portalId, qualifier);
        }

        /// <summary>Stores a text; it replaces the one stored under the same key.</summary>
        public void Add(int portalId, string locale, string qualifier, string stringKey, string stringText)
        {
            Host.Query("INSERT INTO babelfish (portalid, locale, qualifier, stringkey, stringtext) VALUES (@p0, @p1, @p2, @p3, @p4) " +
                "ON CONFLICT (portalid, locale, qualifier, stringkey) DO UPDATE SET stringtext = EXCLUDED.stringtext", portalId, locale, qualifier, stringKey, stringText);
        }

        public void Drop(int portalId, string locale, string qualifier, string stringKey)
        {
            Host.Query("DELETE FROM babelfish WHERE portalid = @p0 AND locale = @p1 AND qualifier = @p2 AND stringkey = @p3", portalId, locale, qualifier, stringKey);
        }
    }
}

namespace belverex.DNN.Modules.BabelFish.UI
{
    /// <summary>
    /// A list of the portal's languages. On a change it raises UpdateRequested with
    /// ProcessedLocale the language being left, then SelectedIndexChanged with CurrentLocale the new one.
    /// </summary>
    public class LocaleSelector : CompositeControl
    {
        private DropDownList _list;

        public event EventHandler UpdateRequested;
        public event EventHandler SelectedIndexChanged;

        public string ProcessedLocale { get; private set; }

        public string CurrentLocale
        {
            get { EnsureChildControls(); return _list.SelectedValue; }
        }

        public int Count
        {
            get { EnsureChildControls(); return _list.Items.Count; }
        }

        protected override void CreateChildControls()
        {
            _list = new DropDownList { ID = "locale", AutoPostBack = true, CausesValidation = false };
            var portal = PortalController.Instance.GetCurrentPortalSettings();
            foreach (string code in new LocaleController().GetLocales(portal.PortalId).Keys)
                _list.Items.Add(new ListItem(code, code) { Selected = code == portal.DefaultLanguage });
            _list.SelectedIndexChanged += (s, e) =>
            {
                ProcessedLocale = (string)ViewState["Locale"] ?? portal.DefaultLanguage;
                UpdateRequested?.Invoke(this, EventArgs.Empty);
                ViewState["Locale"] = _list.SelectedValue;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            };
            Controls.Add(_list);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderChildren(writer);
        }
    }
}
