using Kingdee.BOS.App.Guard.Worker;

namespace Kingdee.BOS.App.Guard.Data.Reader
{
    /// <summary>
    /// Reads worker state or a typed result by worker id, the same key used by IWorkerResultWriter.
    /// </summary>
    public interface IWorkerResultReader
    {
        /// <summary>
        /// 读取工作的状态
        /// </summary>
        /// <param name="workerId"></param>
        /// <returns></returns>
        WorkerExecuteState Read(string workerId);

        /// <summary>
        /// 读取工作的结果
        /// </summary>
        /// <typeparam name="T">结果类型</typeparam>
        /// <param name="workerId">工作ID</param>
        /// <returns></returns>
        WorkerExecuteResultState<T> ReadResult<T>(string workerId) where T : class, new();
    }
}
