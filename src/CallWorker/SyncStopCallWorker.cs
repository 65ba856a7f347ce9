/*
 * Stops and removes, on the calling thread, the worker registered under a handle in the
 * WorkerManager. Start returns unsuccessful only when the context or handle is missing. Once the
 * manager is reached, the result is success even if stopping throws, because the exception is only
 * logged.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Core.Log;
namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class SyncStopCallWorker : AbstractWorker
    {
        private Context _ctx;
        private string _handle = string.Empty;

        public SyncStopCallWorker(string handle,Context ctx)
        {
            _handle = handle;
            _ctx = ctx;
        }


        public override ResultInfo Start()
        {
            ResultInfo rInfo = new ResultInfo();
            Context ctx = _ctx;
            if (ctx==null)
            {
                return rInfo;
            }
            string handle = _handle;
            // A null or empty handle returns before the WorkerManager is touched.
            if (string.IsNullOrEmpty(_handle))
            {
                return rInfo;
            }
            try
            {
                IWorkerManager iWorkerMgr = WorkerManager.GetWorkerManager();
                // Stop runs before Remove, so the worker is halted while the manager can still
                // look it up by handle.
                iWorkerMgr.Stop(ctx,handle);
                iWorkerMgr.Remove(ctx,handle);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "the call worker stop is error.", _handle);
            }
            // This is reached after a caught exception too, so success here only means the request
            // was attempted.
            rInfo.IsSuccessed = true;
            return rInfo;
        }

        public override ResultInfo Stop()
        {
            ResultInfo rInfo = new ResultInfo();
         
            return rInfo;
        }
    }
}
