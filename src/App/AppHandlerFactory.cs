
/*
 * Returns the queued AppAsyncHandler only when "_guardAppHandler" is exactly "async". Any other
 * value, a missing key or a missing configuration gives the synchronous AppHandler.
 */
namespace Kingdee.BOS.App.Guard.App
{
    /// <summary>
    /// 应用程序处理器生成类
    /// </summary>
    public class AppHandlerFactory
    {
        /// <summary>
        /// 生成站点应用程序处理器
        /// </summary>
        /// <returns></returns>
        public static IAppHandler Create()
        {
            if (KDConfiguration.Current != null &&
                KDConfiguration.Current.GetAppSettingItemValue("_guardAppHandler") == "async")
            {
                return new AppAsyncHandler();
            }

            return new AppHandler();
        }
    }
}
