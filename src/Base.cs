/*
 * Supplies shared pieces for the form module: default HTML templates and folder names, predicates
 * that group form item types, a routine that creates portal folders and can open write access on
 * them, and a base controller. CheckFolder walks a slash-separated path one level at a time and
 * adds each missing folder through FolderManager. It then can grant write permission on the
 * deepest folder, and it resynchronizes the portal's folders. BaseController holds the ids of one
 * module instance and loads its settings, module, portal and tab from DotNetNuke controllers on
 * first read. One of the Initialize overloads must run first so those ids are set before any lazy
 * property is read.
 */
using System;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using System.Collections;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;
using System.Text;
using System.IO;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.ComponentModel;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Common.Utilities;
using DotNetNuke.UI.Modules;

namespace belverex.DNN.Modules.Form
{
    public class Base
    {
        #region Constants

        /// <summary>
        /// The header opens a three-column table with widths of 30%, 69% and 1%, and only the
        /// footer closes it, so the two must be used as a pair around the item rows.
        /// </summary>
        public const string DEFAULT_FORM_HEADER_TEMPLATE = "<table width=\"100%\" cellpadding=\"2\" cellspacing=\"2\" border=\"0\"><colgroup><col width=\"30%\"><col width=\"69%\"><col width=\"1%\"></colgroup>";
        /// <summary>
        /// Each item row puts [PENCIL][LABEL] in the first column, [FORMITEM][VALIDATOR] in the
        /// second and [REQUIREDIMAGE] in the narrow last one, matching the header's column widths.
        /// </summary>
        public const string DEFAULT_FORM_ITEM_TEMPLATE = "<tr valign=\"top\"><td style=\"white-space: nowrap;\">[PENCIL][LABEL]</td><td>[FORMITEM][VALIDATOR]</td><td>[REQUIREDIMAGE]</td></tr>";
        /// <summary>
        /// Label items get a single cell spanning all three columns, with no validator or required
        /// marker.
        /// </summary>
        public const string DEFAULT_FORM_LABEL_TEMPLATE = "<tr><td colspan=\"3\">[PENCIL][FORMITEM]</td></tr>";
        public const string DEFAULT_FORM_FOOTER_TEMPLATE = "</table>";
        public const string UPLOAD_FOLDER = "ReceivedFiles";
        public const string THEMES_FOLDER = "Themes";

        #endregion
    }

    #region Public Static Class Helpers

    /// <summary>
    /// Each predicate only compares the given type against a fixed list, so any type not listed
    /// returns false.
    /// </summary>
    public static class Helpers
    {
        #region Public Static Methods

        public static bool IsItemTypeAppendableToDropDownList(FormItemType fit)
        {
            return (fit == FormItemType.TextBox || fit == FormItemType.EMailAddress);
        }

        public static bool IsItemGroupable(FormItemType fit)
        {
            return (fit == FormItemType.DropDownList || fit == FormItemType.RadioButtonList || fit == FormItemType.Checkbox);
        }

        public static bool IsItemRenderableAsHeadline(FormItemType fit)
        {
            return (fit == FormItemType.TextBox || fit == FormItemType.DropDownList || fit == FormItemType.RadioButtonList);
        }

        public static bool IsItemEmailAddress(FormItemType fit)
        {
            return (fit == FormItemType.EMailAddress);
        }

        public static bool ValueRequired(FormItemType fit)
        {
            // TextBox and EMailAddress are not in this list, so both return false here.
            return (fit == FormItemType.DropDownList || fit == FormItemType.MultipleSelect || fit == FormItemType.Label || fit == FormItemType.RadioButtonList || fit == FormItemType.SendTo || fit == FormItemType.Hidden);
        }

        /// <summary>
        /// folder must not be null, and only one leading and one trailing slash are trimmed.
        /// Example: "/a/b/" becomes "a/b", so "a" is added if its directory is missing, then "a/b".
        /// </summary>
        public static void CheckFolder(int portalID, string folder, bool checkWritePermissions)
        {
            // check if folder is valid
            if (folder.StartsWith("/"))
                folder = folder.Substring(1);
            if (folder.EndsWith("/"))
                folder = folder.Substring(0, folder.Length - 1);
            // portal settings
            PortalSettings ps = new PortalSettings(portalID);
            // create folder directory
            string[] folderArray = folder.Split('/');
            StringBuilder sbVirtualFolderName = new StringBuilder(string.Empty);
            // Physical paths are built under the portal's home directory on disk with backslashes,
            // while virtual paths are relative to the portal root and use forward slashes.
            StringBuilder sbPhysicalFolderName = new StringBuilder(ps.HomeDirectoryMapPath);
            for (int i = 0; i < folderArray.Length; i++)
            {
                // cambiamos el path
                if (!sbPhysicalFolderName.ToString().EndsWith("\\"))
                    sbPhysicalFolderName.Append("\\");
                sbPhysicalFolderName.Append(folderArray[i]);
                // Adds a separator only between segments. On the first pass the virtual path is
                // empty, so "a" stays bare; on the second pass it becomes "a/" before "b" is
                // joined.
                sbVirtualFolderName.Append(sbVirtualFolderName.ToString().EndsWith("/") || sbVirtualFolderName.Length == 0 ? string.Empty : "/");
                // Existence is tested on disk, but a missing folder is added by its virtual path,
                // so parents are always added before their children.
                if (!Directory.Exists(sbPhysicalFolderName.ToString()))
                    FolderManager.Instance.AddFolder(ps.PortalId, string.Format("{0}{1}", sbVirtualFolderName, folderArray[i]));
                // The segment is appended only after AddFolder, because that call needs the parent
                // path alone. After the loop this holds the full path, for example "a/b".
                sbVirtualFolderName.Append(folderArray[i]);
            }
            // chequeamos los permisos para escritura
            if (checkWritePermissions)
            {
                // Looks up the deepest folder by the virtual path built in the loop.
                IFolderInfo fo = FolderManager.Instance.GetFolder(portalID, sbVirtualFolderName.ToString());
                PermissionController pc = new PermissionController();
                // The first permission returned for code SYSTEM_FOLDER and key WRITE is taken as
                // the write permission.
                ArrayList aPermissions = pc.GetPermissionByCodeAndKey("SYSTEM_FOLDER", "WRITE");
                PermissionInfo pWrite = ((PermissionInfo)aPermissions[0]);
                bool contains = false;
                // An existing grant of that permission to role id -1 is switched to allowed. Only
                // when none is found is a new entry added below, so this call adds no second entry
                // for that role.
                foreach (FolderPermissionInfo p in fo.FolderPermissions)
                {
                    if (p.RoleID == -1 && p.PermissionID == pWrite.PermissionID)
                    {
                        p.AllowAccess = true;
                        contains = true;
                        break;
                    }
                }

                if (!contains)
                {
                    FolderPermissionInfo fpi = new FolderPermissionInfo();
                    fpi.RoleID = -1;
                    fpi.PermissionID = pWrite.PermissionID;
                    fpi.AllowAccess = true;
                    fo.FolderPermissions.Add(fpi);
                }

                // A failed save is logged and swallowed, so the method still goes on to
                // synchronize.
                try
                {
                    FolderPermissionController.SaveFolderPermissions(fo);
                }
                catch (Exception ex)
                {
                    DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
                }
            }
            // Synchronizes the whole portal from its root path, recursively and with the file
            // system, whether or not permissions were checked.
            FolderManager.Instance.Synchronize(portalID, string.Empty, true, true);
        }

        #endregion
    }


	#endregion

    #region BaseController

    /// <summary>
    /// Keeps the ids of one module instance and caches what is loaded from them. Each cached
    /// property loads on first read and is not reloaded after that.
    /// </summary>
    public abstract class BaseController
    {
        #region Private Fields
        private Hashtable _settings;
        private ModuleInfo _configuration;
        private PortalInfo _portalInfo;
        private TabInfo _tabInfo;
        private TabController _tabController;
        private ModuleController _moduleController;
        private PortalController _portalController;

        #endregion

        #region Protected Properties

        /// <summary>
        /// Each controller is created on first use and reused for the life of this object.
        /// </summary>
        protected TabController TabController
        {
            get
            {
                if (_tabController == null)
                {
                    _tabController = new TabController();
                }
                return _tabController;
            }
        }

        protected ModuleController ModuleController
        {
            get
            {
                if (_moduleController == null)
                {
                    _moduleController = new ModuleController();
                }
                return _moduleController;
            }
        }

        protected PortalController PortalController
        {
            get
            {
                if (_portalController == null)
                {
                    _portalController = new PortalController();
                }
                return _portalController;
            }
        }

        #endregion

        #region Public Properties

        public int TabModuleID { get; set; }

        public UserInfo UserInfo { get; set; }

        public int TabID { get; set; }

        public int ModuleID { get; set; }

        public int PortalID { get; set; }

        /// <summary>
        /// On first read, this starts from the module's own settings and copies the tab-module
        /// settings over them, so on a shared key the tab-module value wins. Example: key K set to
        /// 1 at module level and 2 at tab-module level yields 2.
        /// </summary>
        public Hashtable Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = ModuleController.GetModule(ModuleID, Null.NullInteger, true).ModuleSettings;
                    // The module as placed on its tab, which holds the tab-module settings. After
                    // Initialize(portalID, moduleID), TabID keeps its previous value, which is 0 on
                    // a new instance.
                    var modInfo = ModuleController.GetModule(ModuleID, TabID, true);

                    Hashtable tabModuleSettings;
                    try //currently there is a bug in DNN which causes GetTabModuleSettings to throw an exception
                    {
                        tabModuleSettings = modInfo.TabModuleSettings;
                    }
                    catch
                    {
                        // If reading the tab-module settings throws, an empty table is used, which
                        // leaves only the module settings.
                        tabModuleSettings = new Hashtable();
                    }

                    foreach (string key in tabModuleSettings.Keys)
                    {
                        _settings[key] = tabModuleSettings[key];
                    }
                }
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        public ModuleInfo Configuration
        {
            get
            {
                if (_configuration == null)
                {
                    _configuration = ModuleController.GetModule(ModuleID, Null.NullInteger, true);
                }
                return _configuration;
            }
            // Setting a module also copies its module, tab-module, tab and portal ids, so value
            // must not be null.
            set
            {
                _configuration = value;
                ModuleID = value.ModuleID;
                TabModuleID = value.TabModuleID;
                TabID = value.TabID;
                PortalID = value.PortalID;
            }
        }

        /// <summary>
        /// This value is not cached and not tied to PortalID. Each read returns the settings of the
        /// portal that is current for the request.
        /// </summary>
        public PortalSettings PortalSettings { get { return PortalController.Instance.GetCurrentPortalSettings(); } }

        public PortalInfo PortalInfo
        {
            get
            {
                if (_portalInfo == null)
                {
                    // Loaded once from PortalID; changing PortalID afterwards does not reload it.
                    _portalInfo = PortalController.GetPortal(PortalID);
                }
                return _portalInfo;
            }
        }

        public TabInfo TabInfo
        {
            get
            {
                if (_tabInfo == null)
                {
                    // Loaded once from TabID and PortalID on first read.
                    _tabInfo = TabController.GetTab(TabID, PortalID, false);
                }
                return _tabInfo;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Settings are taken from the context before Configuration is set, so the settings merge
        /// in the getter does not run unless the context's settings are null. PortalID is assigned
        /// last, so the current portal's id replaces the one copied from Configuration.
        /// </summary>
        public void Initialize(ModuleInstanceContext moduleContext)
        {
            Settings = moduleContext.Settings;
            Configuration = moduleContext.Configuration;
            UserInfo = moduleContext.PortalSettings.UserInfo;
            PortalID = moduleContext.PortalSettings.PortalId;
        }

        /// <summary>
        /// This only sets the two ids. Settings, Configuration, PortalInfo and TabInfo then load
        /// from them on first read unless they are already cached, and TabID and UserInfo keep
        /// their previous values.
        /// </summary>
        public void Initialize(int portalID, int moduleID)
        {
            PortalID = portalID;
            ModuleID = moduleID;
        }

        #endregion
    }

    #endregion
}
