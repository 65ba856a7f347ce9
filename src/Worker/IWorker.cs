using Kingdee.BOS.Guard.Core;

namespace Kingdee.BOS.App.Guard.Worker
{
    /// <summary>
    /// A unit of background work; Id and GetId are both meant to identify the same worker.
    /// </summary>
    public interface IWorker
    {
        string Id { get; }

        /// <summary>
        /// 获取工作ID
        /// </summary>
        /// <returns></returns>
        string GetId();

        /// <summary>
        /// 开始工作
        /// </summary>
        /// <returns></returns>
        ResultInfo Start();

        /// <summary>
        /// 停止工作
        /// </summary>
        /// <returns></returns>
        ResultInfo Stop();

    }
}
