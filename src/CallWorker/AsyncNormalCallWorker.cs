/*
 * Runs a SyncCallWorker on a background AsyncWorker. The two workers share this worker's Id. Start
 * reports success once the background run is launched, so its result says nothing about how the
 * call itself turns out. Stop halts the background run first and then the inner call worker.
 */
using System;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.App.Guard.Worker;
namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class AsyncNormalCallWorker : AbstractWorker
    {
        private AsyncWorker _asyncWorker;
        private IWorker _callWorker;
        public AsyncNormalCallWorker(Context ctx, CallInstruction callInstruction)
        {
            // The inner worker gets this instance's Id, so both workers can be found under the
            // same identifier.
            _callWorker = new SyncCallWorker(Id, ctx, callInstruction);
            // Run is the body executed by the AsyncWorker. No completion callback is passed, so
            // nothing here receives the WorkerResult.
            _asyncWorker = new AsyncWorker(Run, (Action<WorkerResult>)null);
        }
        public override ResultInfo Start()
        {
            ResultInfo rInfo = new ResultInfo();
            rInfo.IsSuccessed = true;
            _asyncWorker.Start();
            return rInfo;
        }

        public override ResultInfo Stop()
        {
            ResultInfo rInfo = new ResultInfo();
            _asyncWorker.Stop();
            // The inner call worker is stopped after the AsyncWorker. The returned ResultInfo
            // never has IsSuccessed set here.
            _callWorker.Stop();
            return rInfo;
        }

        private void Run(WorkerInfo workerInfo)
        {
            _callWorker.Start();
        }
    }
}
