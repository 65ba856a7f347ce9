using Kingdee.BOS.DataCenterContainer;

namespace Kingdee.BOS.App.Guard.Worker
{
    /// <summary>
    /// Holds workers by id, so GetWorker, RemoveWorker and Clear act on what AddWorker stored.
    /// </summary>
    public interface IWorkerPool
    {
        /// <summary>
        /// 添加工作
        /// </summary>
        /// <param name="worker"></param>
        void AddWorker(IWorker worker);
        /// <summary>
        /// 获取工作
        /// </summary>
        /// <param name="workerId"></param>
        /// <returns></returns>
        IWorker GetWorker(string workerId);
        /// <summary>
        /// 移除工作
        /// </summary>
        /// <param name="workerId"></param>
        void RemoveWorker(string workerId);
        /// <summary>
        /// 清除工作
        /// </summary>
        void Clear();
    }
}
