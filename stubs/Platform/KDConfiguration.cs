// Stand-in for the host ERP platform: the application settings. Not the real platform code.
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace Kingdee.BOS
{
    /// <summary>
    /// The running program's appSettings (its .config file), copied into <see cref="AppSettings"/>,
    /// from which every value is read (so a value can also be set at run time).
    /// </summary>
    public class KDConfiguration
    {
        private static readonly KDConfiguration _current = new KDConfiguration(ConfigurationManager.AppSettings);

        public KDConfiguration(NameValueCollection settings)
        {
            AppSettings = new NameValueCollection(settings ?? new NameValueCollection());
        }

        public static KDConfiguration Current
        {
            get { return _current; }
        }

        public NameValueCollection AppSettings { get; private set; }

        /// <summary>The setting's value, or null when it is missing.</summary>
        public string GetAppSettingItemValue(string key)
        {
            return AppSettings[key];
        }

        /// <summary>Setting "IsManagementSite" = "true".</summary>
        public bool IsManagementSite
        {
            get { return string.Equals(GetAppSettingItemValue("IsManagementSite"), "true", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>Setting "ManagementSiteUrl".</summary>
        public string ManagementSiteUrl
        {
            get { return GetAppSettingItemValue("ManagementSiteUrl"); }
        }
    }
}
