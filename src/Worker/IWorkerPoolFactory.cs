using Kingdee.BOS.DataCenterContainer;

namespace Kingdee.BOS.App.Guard.Worker
{
    /// <summary>
    /// Builds the worker pool for one context.
    /// </summary>
    public interface IWorkerPoolFactory
    {
        /// <summary>
        /// 创建工作池
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        IWorkerPool Create(Context ctx);
    }
}
