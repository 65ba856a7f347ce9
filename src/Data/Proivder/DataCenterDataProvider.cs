/*
 * Hands out the data-center readers, writers and detection item repository used by the guard app,
 * with each reader and writer built new around the caller's Context. Every getter is virtual, so a
 * subclass can replace any one of them. The detection command reader and writer both work on the
 * T_BAS_GUARDDETECTIONCOMMAND table, one reading what the other writes.
 */
using Kingdee.BOS.App.Guard.Data.Reader;
using Kingdee.BOS.App.Guard.Data.Writer;
using Kingdee.BOS.DependencyInjection;

namespace Kingdee.BOS.App.Guard.Data.Proivder
{
    /// <summary>
    /// 数据中心数据提供者类
    /// </summary>
    public class DataCenterDataProvider : IDataProvider
    {
        /// <summary>
        /// 获取检测命令读取器
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <returns>检测命令读取器实例</returns>
        public virtual IDetectionCDReader GetDetectionCDReader(Context ctx)
        {
            // The reader keeps this ctx and runs each of its queries with it.
            return new DetectionCDDataCenterReader(ctx);
        }

        /// <summary>
        /// 获取检测命令写入器
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <returns>检测命令写入器实例</returns>
        public virtual IDetectionCDWriter GetDetectionCDWriter(Context ctx)
        {
            return new DetectionCDWriter(ctx);
        }
        /// <summary>
        /// 获取工作结果读取器
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <returns>工作结果读取器实例</returns>
        public virtual IWorkerResultReader GetWorkerResultReader(Context ctx)
        {
            return new WorkerResultReader(ctx);
        }

        /// <summary>
        /// 获取工作结果写入器
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <returns>工作结果写入器实例</returns>
        public virtual IWorkerResultWriter GetWorkerResultWriter(Context ctx)
        {
            return new WorkerResultWriter(ctx);
        }

        /// <summary>
        /// 获取检测项信息仓储
        /// </summary>
        /// <returns>检测项信息仓储实例</returns>
        public virtual IDetectionItemInfoRepository GetDetectionItemInfoRepository()
        {
            IDetectionItemInfoRepository detectionItemInfoRepository = null;
            // The test repository is chosen only when the app setting _guardIsTest equals the
            // exact lowercase string "true"; a missing configuration, a missing key or any other
            // value such as "True" falls through to the normal repository.
            if (KDConfiguration.Current!=null&&KDConfiguration.Current.GetAppSettingItemValue("_guardIsTest")== "true")
            {
                //获取本地开发时使用的检测仓库
                detectionItemInfoRepository = new TestDetectionItemInfoRepository();

            }
            else
            {
                //获取的检测仓库
                detectionItemInfoRepository = new DetectionItemInfoRepository();

            }
            // The chosen instance is passed as the argument to ServiceProvider.Current.GetService,
            // and whatever that call returns is what callers get.
            return ServiceProvider.Current.GetService<IDetectionItemInfoRepository>(detectionItemInfoRepository);

        }
    }
}
