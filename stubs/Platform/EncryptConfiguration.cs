// Stand-in for the host ERP platform: encrypted settings (here: plain appSettings). Not the real platform code.
namespace Kingdee.BOS.Configuation.EncryptConfiguration
{
    public static class EncryptConfigurationUtils
    {
        /// <summary>The appSetting of that key (the stand-in stores it unencrypted); null when missing.</summary>
        public static string GetValue(string key)
        {
            return KDConfiguration.Current.GetAppSettingItemValue(key);
        }
    }
}
