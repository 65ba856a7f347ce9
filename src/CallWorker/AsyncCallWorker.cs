/*
 * Runs one call instruction on a background worker and publishes its outcome to the result pool of
 * kind 1 under the handle given at construction. Start hands Run to the AsyncWorker. Run calls
 * DoExecute, which asks OperactionCallerFactroy for a caller and attaches a CallerProgressHandler
 * when the caller reports progress. DoExecute then validates, executes and writes a completed
 * state for the handle. Stop halts the AsyncWorker, writes its own completed state and stops the
 * caller that DoExecute stored in _operactionCaller. The inherited CallBack is invoked on every
 * path out of Run.
 */
using Kingdee.BOS.App.Guard.Caller;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;
using System;

namespace Kingdee.BOS.App.Guard.CallWorker
{
    /// <summary>
    /// 异步的调用操作.
    /// </summary>
    public class AsyncCallWorker : AbstractWorker
    {
        /// <summary>
        /// 上下文.
        /// </summary>
        private Context _ctx;

        /// <summary>
        /// 调用器.
        /// </summary>
        private CallInstruction _callInstruction;
        /// <summary>
        /// 异步的work.
        /// </summary>
        private AsyncWorker _asyncWorker;
        /// <summary>
        /// 调用器操作.
        /// </summary>
        private IOperactionCaller _operactionCaller;

        /// <summary>
        /// Key under which every state for this job is written to the result pool, by DoExecute,
        /// the progress handler and Stop alike; it is also the Id handed to the callback.
        /// </summary>
        private string _handle = string.Empty;

        /// <summary>
        /// 异步调用操作 .
        /// </summary>
        /// <param name="handle">.</param>
        /// <param name="ctx">.</param>
        /// <param name="callInstruction">.</param>
        public AsyncCallWorker(string handle, Context ctx, CallInstruction callInstruction)
        {
            this._handle = handle;
            this._ctx = ctx;
            this._callInstruction = callInstruction;
            // The delegate ignores the worker info it receives and simply calls Run.
            this._asyncWorker = new AsyncWorker((workerInfo) =>
            {
                this.Run();
            }, null);
        }

        /// <summary>
        /// Returns a fresh ResultInfo in every case; with a null context or instruction it just
        /// does not start the background worker, and the returned value is the same either way.
        /// </summary>
        public override ResultInfo Start()
        {
            ResultInfo resultInfo = new ResultInfo();
            if (this._ctx == null)
            {
                return resultInfo;
            }

            if (this._callInstruction == null)
            {
                return resultInfo;
            }

            this._asyncWorker.Start();
            return resultInfo;
        }

        /// <summary>
        /// 停止运行.
        /// </summary>
        /// <returns>.</returns>
        public override ResultInfo Stop()
        {
            ResultInfo resultInfo = new ResultInfo();
            // The background worker is stopped first; the state written next marks the job
            // completed and unsuccessful with no result.
            this._asyncWorker.Stop();
            WorkerExecuteResultState workerExecuteResultState = new WorkerExecuteResultState()
            {
                IsCompleted = true,
                IsSuccessed = false,
                Result = null,
                Message = "call worker run is completed."
            };
            // This uses the same pool kind (1) as DoExecute, so the caller's final state, which is
            // unsuccessful after a stop, later overwrites the entry for this handle.
            var workResultPool = WorkerResultPoolFactory.Instance.Create(this._ctx, 1);
            workResultPool.SetWorkerExecuteResult(this._handle, workerExecuteResultState);
            workResultPool.Refresh();

            // _operactionCaller is set only once DoExecute has created a caller, so a Stop before
            // that point skips this step.
            if (this._operactionCaller != null)
            {
                this._operactionCaller.Stop();
            }
            return resultInfo;
        }

        /// <summary>
        /// 执行.
        /// </summary>
        private void Run()
        {
            // The callback always gets the handle as Id. Its WorkerResult.Exception stays null
            // unless something outside DoExecute's inner try threw, such as pool or caller
            // creation or validation.
            WorkerInfo workerInfo = new WorkerInfo()
            {
                Id = this._handle
            };
            WorkerResult workerResult = new WorkerResult();
            try
            {
                // An early return still passes through finally, so the callback fires even though
                // no pool entry was written.
                if (this._ctx == null)
                {
                    return;
                }

                if (this._callInstruction == null)
                {
                    return;
                }

                this.DoExecute();
            }
            catch (Exception er)
            {
                workerResult.Exception = er;
                LogHelper.Error(er, "the async call worker run is error.");
            }
            finally
            {
                if (this.CallBack != null)
                {
                    try
                    {
                        this.CallBack(workerInfo, workerResult);
                    }
                    catch (Exception rer)
                    {
                        LogHelper.Error(rer, "the async call worker call back is error.");
                    }

                }
            }
        }

        /// <summary>
        /// 执行操作.
        /// </summary>
        private void DoExecute()
        {
            // Pool kind 1 is the same one Stop and AsyncCallWorkerProivder use, so readers looking
            // up this handle see this job's states.
            var workerResultPool = WorkerResultPoolFactory.Instance.Create(this._ctx, 1);
            var operactionCaller = new OperactionCallerFactroy().Create(this._ctx, this._callInstruction);
            // The factory returns null only when the instruction's Ope is null or empty; in that
            // case nothing is written to the pool for this handle.
            if (operactionCaller == null)
            {
                return;
            }
            this._operactionCaller = operactionCaller;

            // Only callers implementing ICallerProgress get a handler; it writes in-progress
            // states under the same handle, which the final state below replaces.
            if (operactionCaller is ICallerProgress progressCaller)
            {
                progressCaller.AddProgressHandler(new CallerProgressHandler()
                {
                    Context = this._ctx,
                    WorkerResultPool = workerResultPool,
                    Handle = this._handle
                });
            }

            var resultInfo = operactionCaller.ValidateParameter(this._ctx, this._callInstruction);
            // Validation failure still marks the job completed so pollers stop waiting, with the
            // validation's message and code.
            if (!resultInfo.IsSuccessed)
            {
                WorkerExecuteResultState workerExecuteResultState = new WorkerExecuteResultState();
                workerExecuteResultState.IsCompleted = true;
                workerExecuteResultState.IsSuccessed = false;
                workerExecuteResultState.Result = null;
                workerExecuteResultState.Message = resultInfo.Message;
                workerExecuteResultState.Code = resultInfo.Code;
                workerResultPool.SetWorkerExecuteResult(this._handle, workerExecuteResultState);
                workerResultPool.Refresh();
                return;
            }

            string ope = this._callInstruction != null ? this._callInstruction.Ope : "";
            LogHelper.Debug("the async call worker execute begin.handle:{0},ope:{1}", this._handle, ope);
            try
            {
                var callerResult = operactionCaller.Execute(this._ctx, this._callInstruction);
                // Success stores a fixed message and code 0; failure carries the caller's own
                // message and code, so a caller result with IsSuccessed false and Code 5 is stored
                // with Code 5 and that caller's message.
                WorkerExecuteResultState workerExecuteResultState = new WorkerExecuteResultState()
                {
                    IsCompleted = true,
                    IsSuccessed = callerResult.IsSuccessed,
                    Result = callerResult.Result,
                    Message = callerResult.IsSuccessed == false ? callerResult.Message : "call worker run is completed.",
                    Code = callerResult.IsSuccessed == false ? callerResult.Code : 0
                };

                workerResultPool.SetWorkerExecuteResult(this._handle, workerExecuteResultState);
                workerResultPool.Refresh();
            }
            catch (Exception er)
            {
                // An exception from Execute is logged and becomes a completed, failed state with
                // code -1; Run's catch never sees it, so the callback's Exception stays null.
                WorkerExecuteResultState workerExecuteResultState = new WorkerExecuteResultState()
                {
                    IsCompleted = true,
                    IsSuccessed = false,
                    Result = null,
                    Message = "call worker run is completed.",
                    Code = -1
                };
                workerResultPool.SetWorkerExecuteResult(this._handle, workerExecuteResultState);
                workerResultPool.Refresh();
                LogHelper.Error(er, "the call worker execute is error.");
            }
            LogHelper.Debug("the async call worker execute end.handle:{0},ope:{1}", this._handle, ope);
        }
    }
}
