/*
 * Returns the IDataProvider resolved through the service provider, passing a new
 * DataCenterDataProvider as the default, which is constructed on every call.
 */
using Kingdee.BOS.DependencyInjection;

namespace Kingdee.BOS.App.Guard.Data.Proivder
{
    /// <summary>
    /// 数据提供者工厂类
    /// </summary>
    public class DataProviderFactory
    {
        /// <summary>
        /// 创建数据提供者
        /// </summary>
        /// <returns></returns>
        public static IDataProvider Create()
        {
            IDataProvider provider = ServiceProvider.Current.GetService<IDataProvider>(new DataCenterDataProvider());
            return provider;
        }
    }
}
