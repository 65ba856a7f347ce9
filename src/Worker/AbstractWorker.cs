/*
 * Base for workers: each instance gets an Id made from a new GUID, lowercased with its hyphens
 * removed, giving 32 hex characters. Subclasses supply Start and Stop and invoke the CallBack that
 * is set through the property or through SetCallBackHandler.
 */
using Kingdee.BOS.Guard.Core;
using System;

namespace Kingdee.BOS.App.Guard.Worker
{
    public abstract class AbstractWorker : IWorker, IWorkerCallBack
    {
        private string _id;
        public AbstractWorker()
        {
            _id = Guid.NewGuid().ToString().ToLower().Replace("-", "");
        }
        public virtual string Id
        {
            get
            {
                return _id;
            }
           
        }

        public abstract ResultInfo Start();
        public abstract ResultInfo Stop();

        public virtual string GetId()
        {
            return _id;
        }

        public Action<WorkerInfo, WorkerResult> CallBack { get; set; }

        public void SetCallBackHandler(Action<WorkerInfo, WorkerResult> callBack)
        {
            this.CallBack = callBack;
        }
    }
}
