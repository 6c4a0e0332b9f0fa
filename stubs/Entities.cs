// Stand-in for DotNetNuke (the host): modules, portals, tabs and users. Modules and their
// settings live in the host tables of host.sql; the portals are those the modules name, with the
// languages and e-mail address of the host's configuration.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web.UI;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;

namespace DotNetNuke.Entities.Modules
{
    public interface IHydratable
    {
        void Fill(IDataReader dr);
        int KeyID { get; set; }
    }

    public interface IPortable
    {
        string ExportModule(int moduleID);
        void ImportModule(int moduleID, string content, string version, int userID);
    }

    public interface IUpgradeable
    {
        string UpgradeModule(string version);
    }

    public class DesktopModuleInfo
    {
        public string FolderName { get; set; }
    }

    public class ModuleInfo
    {
        public int ModuleID { get; set; }
        public int TabModuleID { get; set; }
        public int TabID { get; set; }
        public int PortalID { get; set; }
        public DesktopModuleInfo DesktopModule { get; set; }
        public Hashtable ModuleSettings { get; set; }
        public Hashtable TabModuleSettings { get; set; }
    }

    public class ModuleController
    {
        private const string Columns = "SELECT moduleid, tabmoduleid, tabid, portalid, foldername FROM modules ";

        private static ModuleInfo ToModule(object[] row)
        {
            var module = new ModuleInfo
            {
                ModuleID = (int)row[0], TabModuleID = (int)row[1], TabID = (int)row[2], PortalID = (int)row[3],
                DesktopModule = new DesktopModuleInfo { FolderName = (string)row[4] },
                ModuleSettings = new Hashtable(), TabModuleSettings = new Hashtable()
            };
            // Only the module's own settings are loaded. TabModuleSettings stays empty, unlike
            // DotNetNuke, which fills it from the tab-module's settings, so
            // PortalModuleBase.Settings holds the module settings alone here.
            foreach (var setting in Host.Query("SELECT settingname, settingvalue FROM modulesettings WHERE moduleid = @p0", module.ModuleID))
                module.ModuleSettings[setting[0]] = setting[1];
            return module;
        }

        /// <summary>Null where there is no such module. There is no cache to ignore.</summary>
        public ModuleInfo GetModule(int moduleId, int tabId, bool ignoreCache)
        {
            var rows = Host.Query(Columns + "WHERE moduleid = @p0", moduleId);
            return rows.Count == 0 ? null : ToModule(rows[0]);
        }

        public ArrayList GetModulesByDefinition(int portalId, string definitionName)
        {
            var modules = new ArrayList();
            foreach (var row in Host.Query(Columns + "WHERE portalid = @p0 AND definitionname = @p1 ORDER BY moduleid", portalId, definitionName))
                modules.Add(ToModule(row));
            return modules;
        }

        public void UpdateModuleSetting(int moduleId, string settingName, string settingValue)
        {
            Host.Query("INSERT INTO modulesettings (moduleid, settingname, settingvalue) VALUES (@p0, @p1, @p2) " +
                "ON CONFLICT (moduleid, settingname) DO UPDATE SET settingvalue = EXCLUDED.settingvalue",
                moduleId, settingName, settingValue);
        }

        public void DeleteModuleSetting(int moduleId, string settingName)
        {
            Host.Query("DELETE FROM modulesettings WHERE moduleid = @p0 AND settingname = @p1", moduleId, settingName);
        }
    }

    /// <summary>A module's control. The host hands it its module in ModuleConfiguration.</summary>
    public class PortalModuleBase : UserControl
    {
        private Hashtable _settings;

        public ModuleInfo ModuleConfiguration { get; set; }
        public int ModuleId { get { return ModuleConfiguration.ModuleID; } }
        public int PortalId { get { return ModuleConfiguration.PortalID; } }
        public int TabId { get { return ModuleConfiguration.TabID; } }

        public Hashtable Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new Hashtable(ModuleConfiguration.ModuleSettings);
                    foreach (DictionaryEntry setting in ModuleConfiguration.TabModuleSettings)
                        _settings[setting.Key] = setting.Value;
                }
                return _settings;
            }
        }

        public PortalSettings PortalSettings { get { return PortalController.Instance.GetCurrentPortalSettings(); } }

        public string ControlPath { get { return TemplateSourceDirectory + "/"; } }

        public string LocalResourceFile
        {
            get { return ControlPath + Localization.LocalResourceDirectory + "/" + Path.GetFileName(AppRelativeVirtualPath); }
        }
    }
}

namespace DotNetNuke.UI.Modules
{
    public class ModuleInstanceContext
    {
        public Hashtable Settings { get; set; }
        public DotNetNuke.Entities.Modules.ModuleInfo Configuration { get; set; }
        public PortalSettings PortalSettings { get; set; }
    }
}

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public int UserID { get; set; } = Null.NullInteger;
    }
}

namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo
    {
        public int TabID { get; set; }
        public int PortalID { get; set; }
    }

    public class TabController
    {
        public TabInfo GetTab(int tabId, int portalId, bool ignoreCache)
        {
            // This stub never returns null and checks nothing: any tab number gives a TabInfo,
            // unlike DotNetNuke, which gives null for a tab that does not exist.
            return new TabInfo { TabID = tabId, PortalID = portalId };
        }
    }
}

namespace DotNetNuke.Entities.Portals
{
    public class PortalInfo
    {
        public int PortalID { get; set; }
        /// <summary>The portal's folder below the site, as a path: "Portals/0".</summary>
        public string HomeDirectory { get { return "Portals/" + PortalID; } }
    }

    public class PortalSettings
    {
        public PortalSettings(int portalId)
        {
            PortalId = portalId;
        }

        public int PortalId { get; private set; }
        public string HomeDirectoryMapPath { get { return Host.MapPath("~/" + new PortalInfo { PortalID = PortalId }.HomeDirectory + "/"); } }
        /// <summary>
        /// Both values come from the host's configuration and are the same for every portal;
        /// DotNetNuke keeps the default language and e-mail address per portal.
        /// </summary>
        public string DefaultLanguage { get { return Host.Setting("DefaultLanguage", "en-US"); } }
        public string Email { get { return Host.Setting("PortalEmail", string.Empty); } }
        /// <summary>
        /// This is always a new UserInfo whose UserID is Null.NullInteger, as for an anonymous
        /// visitor; DotNetNuke gives the user of the current request.
        /// </summary>
        public Users.UserInfo UserInfo { get; } = new Users.UserInfo();
    }

    public class PortalController
    {
        public static PortalController Instance { get; } = new PortalController();

        /// <summary>The host serves one portal per site, the one its configuration names.</summary>
        public PortalSettings GetCurrentPortalSettings()
        {
            return new PortalSettings(Convert.ToInt32(Host.Setting("PortalId", "0")));
        }

        public PortalInfo GetPortal(int portalId)
        {
            return new PortalInfo { PortalID = portalId };
        }

        /// <summary>The portals that hold modules.</summary>
        public ArrayList GetPortals()
        {
            var portals = new ArrayList();
            // A portal without modules is left out here, whereas DotNetNuke lists every portal.
            foreach (var row in Host.Query("SELECT DISTINCT portalid FROM modules ORDER BY portalid"))
                portals.Add(new PortalInfo { PortalID = (int)row[0] });
            return portals;
        }
    }
}
