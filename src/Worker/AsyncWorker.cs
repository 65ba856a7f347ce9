/*
 * Runs a delegate on KDThread.MainWorker's queue, at most one queued run per worker at a time.
 * StartAsyncRun sets _runflag under a lock before queuing, so further starts do nothing until
 * DoAction finishes. DoAction passes a WorkerInfo carrying this worker's id to Action and captures
 * any exception. It clears the flag, then reports through CallBack with a completed AsyncResult.
 * Stop only invokes StopHandler.
 */
using System;

using Kingdee.BOS.Guard.Core;

namespace Kingdee.BOS.App.Guard.Worker
{
    public class AsyncWorker : IWorker
    {
        /// <summary>
        /// True from the moment a run is queued until DoAction's action has ended.
        /// </summary>
        private bool _runflag = false;
        private object _lockobj = new object();
        private string _id;

        public Action<WorkerResult> CallBack { get; set; }

        public Action StopHandler { get; private set; }

        public Action<WorkerInfo> Action { get; private set; }

        public AsyncWorker(Action<WorkerInfo> action, Action<WorkerResult> callBack, Action stopAction)
            : this(action, callBack)
        {
            StopHandler = stopAction;
        }

        public AsyncWorker(Action<WorkerInfo> action, Action<WorkerResult> callBack)
        {
            _id = System.Guid.NewGuid().ToString().Replace("-", "");
            CallBack = callBack;
            Action = action;
        }

        public string Id
        {
            get { return _id; }
        }

        public string GetId()
        {
            return _id;
        }

        public ResultInfo Start()
        {
            ResultInfo ri = new ResultInfo();
            StartAsyncRun();
            ri.IsSuccessed = true;
            return ri;
        }

        /// <summary>
        /// Returns IsSuccessed false even when the stop handler ran.
        /// </summary>
        public ResultInfo Stop()
        {
            ResultInfo ri = new ResultInfo();
            ri.IsSuccessed = false;
            if (StopHandler != null)
            {
                StopHandler();
            }
            return ri;
        }
        /// <summary>
        /// 开始异步执行
        /// </summary>
        public void StartAsyncRun()
        {
            // The outer check skips the lock when a run is already pending; the check repeated
            // under the lock keeps two racing callers from both queuing.
            if (!_runflag)
            {
                lock (_lockobj)
                {
                    if (!_runflag)
                    {
                        _runflag = true;
                        KDThread.MainWorker.QuequeTask(() =>
                        {
                            DoAction();
                        });
                    }
                }
            }
        }

        public bool IsRuning
        {
            get
            {
                return _runflag;
            }
        }

        protected void DoAction()
        {
            Exception ex = null;
            try
            {
                // With no Action, the run still completes, and the callback reports completion
                // with no exception.
                if (Action != null)
                {
                    WorkerInfo si = new WorkerInfo() { Id = Id };
                    Action(si);
                }
            }
            catch (Exception exc)
            {
                ex = exc;
            }
            // The run is over, so the worker can be started again.
            _runflag = false;
            // The flag is already cleared here, so an exception thrown by the callback escapes
            // DoAction without blocking later starts.
            if (CallBack != null)
            {
                // Completed is true and Result is null; the action's exception, if any, is the
                // only outcome data.
                AsyncResult asynResult = new AsyncResult(true);
                asynResult.Exception = ex;
                CallBack(asynResult);
            }
        }
    }
}
