/*
 * Chooses the detection item type provider from the _isEnabledGuardNormal app setting and passes
 * it to the service provider's GetService.
 */
using Kingdee.BOS.DependencyInjection;

namespace Kingdee.BOS.App.Guard.DetectionProvider
{
    /// <summary>
    /// 检测项目类型提供者工厂
    /// </summary>
    public class DetectionItemProviderFactory
    {
        /// <summary>
        /// 常规模式（_isEnabledGuardNormal=true）从应用平台加载类，否则从Guard插件程序集加载
        /// </summary>
        public static IDetectionItemTypeProvider CreateTypeProvider()
        {
            IDetectionItemTypeProvider provider = IsEnabledNormal() ? (IDetectionItemTypeProvider)new DetectionItemTypeNormalProvider() : new DetectionItemTypeProvider();
            return ServiceProvider.Current.GetService<IDetectionItemTypeProvider>(provider);
        }

        public static bool IsEnabledNormal()
        {
            // Only the exact lowercase text "true" enables normal mode. "True" or a missing
            // configuration leaves it off.
            return KDConfiguration.Current != null && KDConfiguration.Current.GetAppSettingItemValue("_isEnabledGuardNormal") == "true";
        }
    }
}
