using Kingdee.BOS.App.Guard.Data.Model;
using Kingdee.BOS.DataCenterContainer;

namespace Kingdee.BOS.App.Guard.Data.Writer
{
    /// <summary>
    /// Writes task CD records and moves a task through its states, running and then finished; the
    /// bool results report whether the change was made.
    /// </summary>
    public interface IDetectionCDWriter
    {
        /// <summary>
        /// 写入诊断CD信息
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="strDetectionCD"></param>
        /// <returns></returns>
        string Write(string taskId, string strDetectionCD);


        /// <summary>
        ///设置为运行中
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        bool SetRuning(string taskId);

        /// <summary>
        /// 设置为已完成
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        bool SetRunFinished(string taskId);

        /// <summary>
        /// 删除个任务
        /// </summary>
        /// <param name="taskId"></param>
        void Delete(string taskId);

        /// <summary>
        /// 清空
        /// </summary>
        void Clear();
    }
}
