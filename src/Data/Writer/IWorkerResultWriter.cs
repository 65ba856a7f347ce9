using Kingdee.BOS.App.Guard.Worker;

namespace Kingdee.BOS.App.Guard.Data.Writer
{
    /// <summary>
    /// Writes, deletes and clears worker results; Clear is what WorkerResultDataCenterPool.Refresh
    /// calls hourly.
    /// </summary>
    public interface IWorkerResultWriter
    {
        /// <summary>
        /// 写入工作结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="workerId"></param>
        /// <param name="workerExecuteResultState"></param>
        void Write<T>(string workerId, WorkerExecuteResultState<T> workerExecuteResultState)
              where T : class, new();

        /// <summary>
        /// 删除工作结果
        /// </summary>
        /// <param name="workerId"></param>
        void Delete(string workerId);

        /// <summary>
        /// 清除工作结果
        /// </summary>
        void Clear();
    }
}
