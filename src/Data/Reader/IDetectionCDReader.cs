using Kingdee.BOS.App.Guard.Data.Model;
using Kingdee.BOS.DataCenterContainer;

namespace Kingdee.BOS.App.Guard.Data.Reader
{
    /// <summary>
    /// Reads task CD records; ReadIsReady narrows Read to records that are ready to run.
    /// </summary>
    public interface IDetectionCDReader
    {
        /// <summary>
        /// 指定任务ID查询任务CD对象
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        DetectionCDInfo Read(string taskId);

        /// <summary>
        /// 指定任务ID查询任务CD对象，并且处于准备运行的对象状态
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        DetectionCDInfo ReadIsReady(string taskId);

        /// <summary>
        /// 获取最后诊断时间
        /// </summary>
        /// <returns></returns>
        DetectionCDInfo ReadLast();
    }
}
