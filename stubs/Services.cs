// Stand-in for DotNetNuke (the host): folders and files (the portal's folders on disk), folder
// permissions, input filtering, exception logging, and localization read from .resx files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Services.FileSystem
{
    public interface IFolderInfo
    {
        int PortalID { get; }
        string FolderName { get; }
        /// <summary>Relative to the portal's home folder, '/'-separated and ending in '/'.</summary>
        string FolderPath { get; }
        string PhysicalPath { get; }
        Security.Permissions.FolderPermissionCollection FolderPermissions { get; }
    }

    public interface IFileInfo
    {
        string FileName { get; }
        string PhysicalPath { get; }
    }

    internal class FolderInfo : IFolderInfo
    {
        public int PortalID { get; set; }
        public string FolderName { get { return FolderPath.TrimEnd('/').Split('/').Last(); } }
        public string FolderPath { get; set; }
        public string PhysicalPath { get { return Path.Combine(new PortalSettings(PortalID).HomeDirectoryMapPath, FolderPath); } }
        private Security.Permissions.FolderPermissionCollection _permissions;
        public Security.Permissions.FolderPermissionCollection FolderPermissions
        {
            get { return _permissions ?? (_permissions = Security.Permissions.FolderPermissionController.GetFolderPermissions(this)); }
        }
    }

    internal class FileInfo : IFileInfo
    {
        public string FileName { get { return Path.GetFileName(PhysicalPath); } }
        public string PhysicalPath { get; set; }
    }

    public class FolderManager
    {
        public static FolderManager Instance { get; } = new FolderManager();

        private static FolderInfo Folder(int portalId, string folderPath)
        {
            folderPath = folderPath.Trim('/');
            return new FolderInfo { PortalID = portalId, FolderPath = folderPath.Length == 0 ? string.Empty : folderPath + "/" };
        }

        public IFolderInfo AddFolder(int portalId, string folderPath)
        {
            var folder = Folder(portalId, folderPath);
            // A folder made here starts with no permissions, whereas DotNetNuke's AddFolder gives
            // a new folder its parent's permissions.
            Directory.CreateDirectory(folder.PhysicalPath);
            return folder;
        }

        /// <summary>Null where the folder is not on disk.</summary>
        public IFolderInfo GetFolder(int portalId, string folderPath)
        {
            var folder = Folder(portalId, folderPath);
            return Directory.Exists(folder.PhysicalPath) ? folder : null;
        }

        /// <summary>The folders are the disk itself, so there is nothing to bring in; returns how many there are.</summary>
        public int Synchronize(int portalId, string relativePath, bool isRecursive, bool syncFiles)
        {
            var folder = GetFolder(portalId, relativePath);
            return folder == null ? 0 : Directory.GetDirectories(folder.PhysicalPath, "*", isRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Length;
        }

        public void DeleteFolder(IFolderInfo folder)
        {
            Directory.Delete(folder.PhysicalPath, true);
        }
    }

    public class FileManager
    {
        public static FileManager Instance { get; } = new FileManager();

        /// <summary>Null where the file is not on disk.</summary>
        public IFileInfo GetFile(int portalId, string relativePath)
        {
            string path = Path.Combine(new PortalSettings(portalId).HomeDirectoryMapPath, relativePath);
            return File.Exists(path) ? new FileInfo { PhysicalPath = path } : null;
        }

        public IFileInfo MoveFile(IFileInfo file, IFolderInfo destinationFolder)
        {
            string target = Path.Combine(destinationFolder.PhysicalPath, file.FileName);
            File.Move(file.PhysicalPath, target);
            return new FileInfo { PhysicalPath = target };
        }
    }
}

namespace DotNetNuke.Security.Permissions
{
    using DotNetNuke.Services.FileSystem;

    public class PermissionInfo
    {
        public int PermissionID { get; set; }
        public string PermissionCode { get; set; }
        public string PermissionKey { get; set; }
    }

    public class FolderPermissionInfo : PermissionInfo
    {
        public int RoleID { get; set; }
        public bool AllowAccess { get; set; }
    }

    public class FolderPermissionCollection : List<FolderPermissionInfo> { }

    public class PermissionController
    {
        /// <summary>
        /// Only these two permissions exist in this stub, with fixed IDs, and any other code or key
        /// gives an empty list; DotNetNuke reads permissions from its database.
        /// </summary>
        private static readonly PermissionInfo[] Permissions =
        {
            new PermissionInfo { PermissionID = 1, PermissionCode = "SYSTEM_FOLDER", PermissionKey = "READ" },
            new PermissionInfo { PermissionID = 2, PermissionCode = "SYSTEM_FOLDER", PermissionKey = "WRITE" }
        };

        public ArrayList GetPermissionByCodeAndKey(string permissionCode, string permissionKey)
        {
            return new ArrayList(Permissions.Where(p => p.PermissionCode == permissionCode && p.PermissionKey == permissionKey).ToArray());
        }
    }

    /// <summary>Folder permissions are kept for the life of the application.</summary>
    public static class FolderPermissionController
    {
        private static readonly Dictionary<string, FolderPermissionInfo[]> Saved = new Dictionary<string, FolderPermissionInfo[]>();

        private static string Key(IFolderInfo folder)
        {
            return folder.PortalID + ":" + folder.FolderPath;
        }

        internal static FolderPermissionCollection GetFolderPermissions(IFolderInfo folder)
        {
            var permissions = new FolderPermissionCollection();
            lock (Saved)
                if (Saved.TryGetValue(Key(folder), out var saved))
                    permissions.AddRange(saved);
            return permissions;
        }

        public static void SaveFolderPermissions(IFolderInfo folder)
        {
            lock (Saved)
                Saved[Key(folder)] = folder.FolderPermissions.ToArray();
        }
    }
}

namespace DotNetNuke.Security
{
    public class PortalSecurity
    {
        public enum FilterFlag
        {
            NoMarkup = 4
        }

        /// <summary>NoMarkup encodes markup, so that it is stored as text.</summary>
        public string InputFilter(string userInput, FilterFlag filterType)
        {
            return filterType == FilterFlag.NoMarkup ? HttpUtility.HtmlEncode(userInput) : userInput;
        }
    }
}

namespace DotNetNuke.Services.Exceptions
{
    public static class Exceptions
    {
        /// <summary>Logged exceptions, newest last, for the life of the application.</summary>
        public static readonly List<Exception> Log = new List<Exception>();

        public static void LogException(Exception exc)
        {
            // This stub keeps the exception in memory and writes it to standard error; DotNetNuke
            // writes it to its event log.
            lock (Log)
                Log.Add(exc);
            Console.Error.WriteLine(exc);
        }

        /// <summary>Logs the error and shows it in the module's place.</summary>
        public static void ProcessModuleLoadException(Control ctrl, Exception exc)
        {
            LogException(exc);
            // Every visitor sees the exception's own message here, whereas DotNetNuke shows a
            // general error text and keeps the details for administrators.
            ctrl.Controls.AddAt(0, new LiteralControl("<div class=\"NormalRed\">" + HttpUtility.HtmlEncode(exc.Message) + "</div>"));
        }
    }
}

namespace DotNetNuke.Services.Localization
{
    public class Locale
    {
        public string Code { get; set; }
    }

    public class LocaleController
    {
        /// <summary>The languages of the host's configuration, the default one first.</summary>
        public Dictionary<string, Locale> GetLocales(int portalId)
        {
            // The portalId argument is ignored, so every portal gets the languages of the host's
            // configuration, whereas DotNetNuke gives the languages enabled for that portal. A
            // code listed twice gives one entry.
            var locales = new Dictionary<string, Locale>();
            foreach (string code in Host.Setting("Languages", "en-US").Split(','))
                locales[code.Trim()] = new Locale { Code = code.Trim() };
            return locales;
        }
    }

    public static class Localization
    {
        public const string LocalResourceDirectory = "App_LocalResources";
        public const string LocalSharedResourceFile = "SharedResources.resx";
        /// <summary>The host's own strings.</summary>
        public const string GlobalResourceFile = "~/Resources/SharedResources.resx";

        private static readonly Dictionary<string, Dictionary<string, string>> Files = new Dictionary<string, Dictionary<string, string>>();

        public static string GetString(string key)
        {
            return GetString(key, GlobalResourceFile);
        }

        /// <summary>The value of key in the .resx file named (".resx" may be left off), or null.</summary>
        public static string GetString(string key, string resourceFile)
        {
            // Only the named file is read, whatever the current culture, and the key must match as
            // given; DotNetNuke reads the culture's own resource file first and adds ".Text" to a
            // key without a dot. Files are read once and kept, so later edits to a file are not
            // seen.
            string path = Host.MapPath(resourceFile.EndsWith(".resx") ? resourceFile : resourceFile + ".resx");
            Dictionary<string, string> strings;
            lock (Files)
            {
                if (!Files.TryGetValue(path, out strings))
                {
                    strings = File.Exists(path)
                        ? XDocument.Load(path).Root.Elements("data").ToDictionary(d => (string)d.Attribute("name"), d => (string)d.Element("value"))
                        : new Dictionary<string, string>();
                    Files[path] = strings;
                }
            }
            return strings.TryGetValue(key, out var value) ? value : null;
        }
    }
}
