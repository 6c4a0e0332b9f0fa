// Stand-in for DotNetNuke (the host): Common.Utilities (Null, CBO, Config, HtmlUtils),
// Common.Globals and Framework (Reflection, provider configuration). Plain working versions of the
// members the module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using DotNetNuke.Entities.Modules;

namespace DotNetNuke.Common.Utilities
{
    public static class Null
    {
        public const int NullInteger = -1;

        /// <summary>A database NULL becomes the null value of the field's type (null for a null field).</summary>
        public static object SetNull(object value, object field)
        {
            if (value != DBNull.Value && value != null)
                return value;
            if (field == null)
                return null;
            if (field is int) return NullInteger;
            if (field is bool) return false;
            if (field is DateTime) return DateTime.MinValue;
            if (field is string) return string.Empty;
            return Activator.CreateInstance(field.GetType());
        }

        /// <summary>A null, or a field holding its type's null value, becomes dbNull.</summary>
        public static object GetNull(object field, object dbNull)
        {
            if (field == null || (field is int && (int)field == NullInteger) || (field is string && (string)field == string.Empty)
                || (field is DateTime && (DateTime)field == DateTime.MinValue))
                return dbNull;
            return field;
        }
    }

    public static class CBO
    {
        public static T FillObject<T>(IDataReader dr) where T : IHydratable, new()
        {
            using (dr)
            {
                if (!dr.Read())
                    return default(T);
                var item = new T();
                item.Fill(dr);
                return item;
            }
        }

        public static List<T> FillCollection<T>(IDataReader dr) where T : IHydratable, new()
        {
            var list = new List<T>();
            using (dr)
            {
                while (dr.Read())
                {
                    var item = new T();
                    item.Fill(dr);
                    list.Add(item);
                }
            }
            return list;
        }
    }

    public static class Config
    {
        public static string GetConnectionString()
        {
            return Host.ConnectionString("SiteSqlServer");
        }
    }

    public static class HtmlUtils
    {
        public static string StripTags(string html, bool retainSpace)
        {
            return Regex.Replace(html ?? string.Empty, "<[^>]*>", retainSpace ? " " : string.Empty);
        }
    }
}

namespace DotNetNuke.Common
{
    public static class Globals
    {
        /// <summary>The address of the current tab's page.</summary>
        public static string NavigateURL()
        {
            var request = HttpContext.Current.Request;
            // This stub takes the tab from the request's tabid query value and builds a plain
            // query-string address on the current path, so a request without tabid gives an empty
            // tabid; DotNetNuke takes the active tab from the portal settings and can give a
            // friendly URL.
            return request.Path + "?tabid=" + HttpUtility.UrlEncode(request.QueryString["tabid"]);
        }

        /// <summary>Returns the element named contentType of the content, or null.</summary>
        public static XmlNode GetContent(string content, string contentType)
        {
            var doc = new XmlDocument();
            doc.LoadXml(content);
            // An empty contentType makes SelectSingleNode throw here, whereas DotNetNuke returns
            // the document element for it.
            return doc.SelectSingleNode(contentType);
        }
    }
}

namespace DotNetNuke.Framework
{
    using DotNetNuke.Framework.Providers;

    public static class Reflection
    {
        /// <summary>Creates objectNamespace.DefaultProvider of the providerType section.</summary>
        public static object CreateObject(string providerType, string objectNamespace, string objectAssemblyName)
        {
            string typeName = objectNamespace + "." + ProviderConfiguration.GetProviderConfiguration(providerType).DefaultProvider;
            Type type = string.IsNullOrEmpty(objectAssemblyName)
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null)
                : Type.GetType(typeName + ", " + objectAssemblyName, true);
            return Activator.CreateInstance(type);
        }
    }
}

namespace DotNetNuke.Framework.Providers
{
    public class Provider
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public NameValueCollection Attributes { get; } = new NameValueCollection();
    }

    /// <summary>The dotnetnuke/&lt;type&gt; section: defaultProvider and its providers' attributes.</summary>
    public class ProviderConfiguration
    {
        public string DefaultProvider { get; set; }
        public Hashtable Providers { get; } = new Hashtable();

        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)Host.Section("dotnetnuke/" + strProvider, new ProviderConfigurationHandler());
        }
    }

    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            var config = new ProviderConfiguration { DefaultProvider = section.Attributes["defaultProvider"].Value };
            // Only add entries are read in this stub; DotNetNuke's provider configuration also
            // applies remove and clear entries.
            foreach (XmlNode add in section.SelectNodes("providers/add"))
            {
                var provider = new Provider { Name = add.Attributes["name"].Value, Type = add.Attributes["type"]?.Value };
                // Every attribute is copied here, name and type included, whereas DotNetNuke's
                // Provider leaves those two out of its attributes.
                foreach (XmlAttribute a in add.Attributes)
                    provider.Attributes.Add(a.Name, a.Value);
                config.Providers[provider.Name] = provider;
            }
            return config;
        }
    }
}

// Namespaces the module names only in using lines; a namespace is seen only through a type in it.
namespace DotNetNuke.Services.Search { internal class Namespace { } }
namespace DotNetNuke.Entities.Content { internal class Namespace { } }
namespace DotNetNuke.ComponentModel { internal class Namespace { } }
