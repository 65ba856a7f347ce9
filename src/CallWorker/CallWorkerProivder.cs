/*
 * Type 0 provider: pools are WorkerResultPool keyed by the context's DBId, call workers are
 * AsyncNormalCallWorker, and stop requests get a SyncStopCallWorker for the handle. It mirrors the
 * type 1 provider by passing 0 to the same factories.
 */
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class CallWorkerProivder : ICallWorkerProivder
    {
        #region "ICallWorkerProivder"
        public virtual IWorkerResultPool GetWorkerResultPool(Context ctx)
        {
            return WorkerResultPoolFactory.Instance.Create(ctx, 0);
        }

        public virtual IWorker GetCallWorker(Context ctx, CallInstruction callInstruction)
        {
            return CallWorkerFactory.Instance.Create(ctx, callInstruction, 0);
        }

        public virtual IWorker GetStopCallWorker(Context ctx, string handle)
        {
            return new SyncStopCallWorker(handle, ctx);
        }
        #endregion
    }
}
