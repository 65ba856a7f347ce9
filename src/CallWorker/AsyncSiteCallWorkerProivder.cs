/*
 * Type 1 provider: result pools come from WorkerResultDataCenterPool and call workers are
 * AsyncSiteCallWorker, both chosen by passing 1 to the singleton factories. Stop requests build an
 * AsyncSiteStopCallWorker for the given handle directly, without a factory. The members are
 * virtual, so a subclass can swap any single piece.
 */
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class AsyncSiteCallWorkerProivder : ICallWorkerProivder
    {
        #region "ICallWorkerProivder"
        public virtual IWorkerResultPool GetWorkerResultPool(Context ctx)
        {
            //@按照当前管理中心数据库
            return WorkerResultPoolFactory.Instance.Create(ctx, 
                1);
        }

        public virtual IWorker GetCallWorker(Context ctx, CallInstruction callInstruction)
        {
            return CallWorkerFactory.Instance.Create(ctx, callInstruction,
                1);
        }

        public virtual IWorker GetStopCallWorker(Context ctx, string handle)
        {
            return new AsyncSiteStopCallWorker(handle, ctx);
        }
        #endregion
    }
}
