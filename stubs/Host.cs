// Stand-in for the DotNetNuke host: the part of its configuration and its database that the
// other stand-ins share. The host's settings come from the application's configuration file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web.Hosting;
using Npgsql;

namespace DotNetNuke
{
    internal static class Host
    {
        private static Configuration _file;

        /// <summary>
        /// Outside a web site, the program's own configuration file, opened directly: once System.Web
        /// has a request context, Mono's ConfigurationManager looks for a web site's instead.
        /// </summary>
        private static Configuration File
        {
            get
            {
                return _file ?? (_file = ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None));
            }
        }

        public static string Setting(string key, string fallback)
        {
            return (HostingEnvironment.IsHosted ? ConfigurationManager.AppSettings[key] : File.AppSettings.Settings[key]?.Value) ?? fallback;
        }

        public static string ConnectionString(string name)
        {
            return (HostingEnvironment.IsHosted ? ConfigurationManager.ConnectionStrings[name] : File.ConnectionStrings.ConnectionStrings[name]).ConnectionString;
        }

        public static object Section(string name, IConfigurationSectionHandler handler)
        {
            if (HostingEnvironment.IsHosted)
                return ConfigurationManager.GetSection(name);
            var xml = new System.Xml.XmlDocument();
            xml.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            return handler.Create(null, null, xml.SelectSingleNode("configuration/" + name));
        }

        /// <summary>Maps "~/x/y" to the site's folder, or to SiteRoot (else the program's folder) outside a web site.</summary>
        public static string MapPath(string virtualPath)
        {
            if (HostingEnvironment.IsHosted)
                return HostingEnvironment.MapPath(virtualPath);
            string root = Setting("SiteRoot", AppDomain.CurrentDomain.BaseDirectory);
            return Path.Combine(root, virtualPath.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        }

        public static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] values)
        {
            var cmd = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>Runs one statement with @p0, @p1, ... as its values and returns its rows.</summary>
        public static List<object[]> Query(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (var connection = new NpgsqlConnection(Common.Utilities.Config.GetConnectionString()))
            {
                connection.Open();
                using (var reader = Command(connection, sql, values).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }
}
