/*
 * Chooses the plugin provider from "_guardAssemblyPluginProvider". "k3cloudgurad" selects the site
 * provider, "custom" selects the custom provider, and anything else keeps the default provider.
 * The choice is passed to ServiceProvider.Current.GetService, and its result is what the method
 * returns.
 */
using Kingdee.BOS.App.Guard.WebSite;

namespace Kingdee.BOS.App.Guard.AssemblyExtend
{
    /// <summary>
    /// 针对探测程序集的插件的提供程序的工厂类
    /// </summary>
    public class DetectionAssemblyPluginProviderFactory
    {
        /// <summary>
        /// 创建合适的插件程序集的提供程序
        /// </summary>
        /// <returns></returns>
        public static IDetectionAssemblyPluginProvider Create()
        {
             IDetectionAssemblyPluginProvider pluginProvider=new DetectionAssemblyPluginProvider();
            // Both comparisons are exact and case-sensitive, so "Custom" falls back to
            // DetectionAssemblyPluginProvider.
            if(KDConfiguration.Current != null&&
                KDConfiguration.Current.GetAppSettingItemValue("_guardAssemblyPluginProvider")=="k3cloudgurad")
            {
                pluginProvider = new DetectionAssemblyPluginInSiteProvider();
            }
            else if (KDConfiguration.Current != null &&
               KDConfiguration.Current.GetAppSettingItemValue("_guardAssemblyPluginProvider") == "custom")
            {
                pluginProvider = new DetectionAssemblyPluginCustomProvider();
            }
            pluginProvider = DependencyInjection.ServiceProvider.Current.GetService<IDetectionAssemblyPluginProvider>(pluginProvider);
            return pluginProvider;
        }
    }
}
