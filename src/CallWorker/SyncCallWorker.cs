/*
 * Runs one call instruction on the calling thread and records its outcome in a worker result pool
 * under the handle. Start checks the context and instruction, then calls DoExecute. Its finally
 * block invokes CallBack on every path, including the early returns, passing a WorkerInfo with the
 * handle and a WorkerResult that carries only an exception thrown out of DoExecute. DoExecute
 * builds an operation caller, validates, executes, and stores a completed WorkerExecuteResultState
 * in the pool, refreshing the pool after each store. Stop reaches the caller only after DoExecute
 * has created it.
 */
using System;

using Kingdee.BOS.App.Guard.Caller;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class SyncCallWorker : BOS.App.Guard.Worker.AbstractWorker
    {
        /// <summary>
        /// The handle keys this run's entry in the pool and is the id reported to CallBack.
        /// </summary>
        private string _handle = string.Empty;
        private Context _ctx;
        private CallInstruction _callInstruction;
        /// <summary>
        /// Set in DoExecute before validation and execution, so a Stop issued while Execute runs
        /// can reach the live caller; before that, Stop does nothing.
        /// </summary>
        private IOperactionCaller _operactionCaller;

        public SyncCallWorker(string handle, Context ctx, CallInstruction callInstruction)
        {
            _handle = handle;
            _ctx = ctx;
            _callInstruction = callInstruction;
        }

        public override ResultInfo Start()
        {
            //发送通知
            WorkerInfo si = new WorkerInfo() { Id = _handle };
            WorkerResult result = new WorkerResult();
            ResultInfo ri = new ResultInfo();
            try
            {
                Context ctx = _ctx;
                if (ctx == null)
                {
                    LogHelper.Debug("Kingdee.BOS.App.Guard.CallWorker.SyncCallWorker.Start error.", "ctx is null");
                    // The finally block still runs, so CallBack receives an empty result with no
                    // exception, and IsSuccessed is left unset.
                    return ri;
                }
                if (this._callInstruction == null)
                {
                    LogHelper.Debug("Kingdee.BOS.App.Guard.CallWorker.SyncCallWorker.Start error.", "this._callInstruction is null");
                    return ri;
                }
                DoExecute();
            }
            catch (Exception ex)
            {
                // Only exceptions escaping DoExecute arrive here, for example from the factories
                // or ValidateParameter; failures inside Execute are caught and stored in the pool
                // within DoExecute.
                result.Exception = ex;
                LogHelper.Error(ex, "the sync call worker run is error.");
            }
            finally
            {
                if (CallBack != null)
                {
                    try
                    {
                        // A throwing callback is logged and swallowed, so Start still returns
                        // normally.
                        CallBack.Invoke(si, result);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex, "the sync call worker call back is error.");
                    }
                }
            }
            // Reached even after DoExecute threw, so success here means only that the run was
            // attempted; the real outcome lives in the pool entry and in the callback's Exception.
            ri.IsSuccessed = true;
            return ri;
        }

        public override ResultInfo Stop()
        {
            ResultInfo ri = new ResultInfo();
            if (_operactionCaller != null)
            {
                _operactionCaller.Stop();
            }
            return ri;
        }

        private void DoExecute()
        {
            // The pool type follows whichever provider the provider factory returns, so results
            // land in the same kind of pool the matching stop and read paths use.
            ICallWorkerProivder cwf = CallWorkerProivderFactory.Create();
            IWorkerResultPool wrp = cwf.GetWorkerResultPool(_ctx);
            IOperactionCaller oc = new OperactionCallerFactroy().Create(_ctx, _callInstruction);
            _operactionCaller = oc;

            ResultInfo logValRi = oc.ValidateParameter(_ctx, _callInstruction);
            // The progress handler is attached before the validation result is checked, so it is
            // registered even when validation then fails.
            if (oc is ICallerProgress)
            {
                //加入跨域线程的状态,请求加入到操作中。
                ((ICallerProgress)oc).AddProgressHandler(
                    new CallerProgressHandler()
                    {
                        Context = _ctx,
                        WorkerResultPool = wrp,
                        Handle = _handle
                    });
            }
            // On a validation failure, the entry is marked completed and unsuccessful with the
            // validator's message and code, and Execute is never called.
            if (!logValRi.IsSuccessed)
            {
                WorkerExecuteResultState<object> wes = new WorkerExecuteResultState<object>()
                {
                    IsCompleted = true,
                    IsSuccessed = false,
                    Result = null,
                    Message = logValRi.Message,
                    Handle = this._handle,
                    Code = logValRi.Code
                };
                wrp.SetWorkerExecuteResult(this._handle, wes);
                wrp.Refresh();
                return;
            }
            string ope = this._callInstruction != null ? _callInstruction.Ope : "";
            LogHelper.Debug("the sync call worker execute begin.handle:{0},ope:{1}", this._handle, ope);
            try
            {
                ResultInfo<object> ri = oc.Execute(_ctx, _callInstruction);
                // On success, the message is fixed text and the code is 0; on failure, the
                // caller's message and code are kept.
                WorkerExecuteResultState<object> wes = new WorkerExecuteResultState<object>()
                {
                    IsCompleted = true,
                    IsSuccessed = ri.IsSuccessed,
                    Result = ri.Result,
                    Message = !ri.IsSuccessed ? ri.Message : "call worker run is completed.",
                    Handle = this._handle,
                    Code = !ri.IsSuccessed ? ri.Code : 0
                };
                wrp.SetWorkerExecuteResult(this._handle, wes);
                wrp.Refresh();
            }
            catch (Exception ex)
            {
                // Code -1 marks a thrown Execute, but the message matches the success text and
                // Handle is not set on this state, although it is stored under the handle.
                WorkerExecuteResultState<object> wes = new WorkerExecuteResultState<object>()
                {
                    IsCompleted = true,
                    IsSuccessed = false,
                    Result = null,
                    Message = "call worker run is completed.",
                    Code = -1
                };
                wrp.SetWorkerExecuteResult(this._handle, wes);
                wrp.Refresh();
                // Logged only after the pool is updated, and not rethrown, so Start's catch and
                // CallBack never see this exception.
                LogHelper.Error(ex, "the sync call worker execute is error.");
            }
            LogHelper.Debug("the sync call worker execute end.handle:{0},ope:{1}", this._handle, ope);
        }
    }
}
