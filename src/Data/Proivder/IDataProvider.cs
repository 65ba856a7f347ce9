using Kingdee.BOS.App.Guard.Data.Reader;
using Kingdee.BOS.App.Guard.Data.Writer;
using Kingdee.BOS.DataCenterContainer;

namespace Kingdee.BOS.App.Guard.Data.Proivder
{
    /// <summary>
    /// Single entry point for data access; the readers and writers are built per context, apart
    /// from the detection item repository, which takes none.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// 获取诊断CD信息读取器
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        IDetectionCDReader GetDetectionCDReader(Context ctx);

        /// <summary>
        /// 获取诊断CD信息写操作
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        IDetectionCDWriter GetDetectionCDWriter(Context ctx);

        /// <summary>
        /// 获取工作结果读取器
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        IWorkerResultReader GetWorkerResultReader(Context ctx);

        /// <summary>
        /// 获取工作结果写操作
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        IWorkerResultWriter GetWorkerResultWriter(Context ctx);

        /// <summary>
        /// 获取诊断项读操作
        /// </summary>
        /// <returns></returns>
        IDetectionItemInfoRepository GetDetectionItemInfoRepository();
    }
}
