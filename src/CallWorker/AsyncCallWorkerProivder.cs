/*
 * Supplies the parts of an asynchronous call: the result pool of kind 1, which AsyncCallWorker
 * writes to, a call worker from CallWorkerFactory built with argument 0, and a SyncStopCallWorker
 * that stops by handle.
 */
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class AsyncCallWorkerProivder : ICallWorkerProivder
    {

        public virtual IWorkerResultPool GetWorkerResultPool(Context ctx)
        {
            return  WorkerResultPoolFactory.Instance.Create(ctx, 1);
        }

        public virtual IWorker GetCallWorker(Context ctx, CallInstruction callInstruction)
        {
            return CallWorkerFactory.Instance.Create(ctx, callInstruction, 0);
        }

        public virtual IWorker GetStopCallWorker(Context ctx, string handle)
        {
            return new SyncStopCallWorker(handle, ctx);
        }
    }
}
