/*
 * Serves the guard app's entry points: starting, stopping and reloading the app handler, testing
 * that the local guard web site answers, and running asynchronous calls. Call turns an instruction
 * into a caller, validates it and asks whether the data center may start work. It then builds a
 * worker, counts it, starts it and returns the worker Id as the handle. GetCallResult polls state
 * with that handle and StopCall stops the work. GetDetectionResult and GetRepairResult use it to
 * fetch typed results from the same worker result pool. Detect calls that started also produce
 * detection logs.
 */
using Kingdee.BOS.App.Guard.Caller;
using Kingdee.BOS.App.Guard.CallWorker;
using Kingdee.BOS.App.Guard.Controller;
using Kingdee.BOS.App.Guard.Data.Reader;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.App.Guard.App;
using Kingdee.BOS.Guard.Contracts;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Core.Utils;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.ServiceFacade.KDServiceClient;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.App.Guard.Utils;
using Kingdee.BOS.App.Guard.Cycle;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.App.Guard
{
    /// <summary>
    /// Guard应用服务类，实现Guard应用服务功能
    /// </summary>
    public class GuardAppService : IGuardAppService
    {
        /// <summary>
        /// 启动Guard应用，并开启监控Guard的守护线程，保证Guard始终处于运行状态
        /// </summary>
        public void Start()
        {
            // Each lifecycle method takes a handler from AppHandlerFactory.Create and delegates to
            // it; the class has no fields and keeps nothing between calls.
            LogHelper.Debug("GuardAppService start.");
            IAppHandler AppHandler = AppHandlerFactory.Create();
            AppHandler.Start();
        }

        /// <summary>
        /// 重新加载程序集
        /// </summary>
        public void ReloadAssebmly()
        {
            // 创建应用程序事件处理器实例
            IAppHandler AppHandler = AppHandlerFactory.Create();
            // 调用应用程序事件处理器实例的ReloadAssembly方法，重新加载程序集
            AppHandler.ReloadAssebmly();
        }

        /// <summary>
        /// 停止Guard应用，并同一停止Guard的守护线程
        /// </summary>
        public void Stop()
        {
            IAppHandler AppHandler = AppHandlerFactory.Create();
            AppHandler.Stop();
        }

        /// <summary>
        /// 测试Guard WebSite站点连通，用于Guard WebSite站点连通测试
        /// </summary>
        public ResultInfo TestVailabled()
        {
            // The result starts as failed, so only a successful TestConnected sets it to true; the
            // not-connected and exception paths both leave it false.
            ResultInfo ret = new ResultInfo()
            {   
                IsSuccessed = false,    
            };
            try
            {
                // 创建Guard调用服务代理对象
                var proxy = new GuardCallServiceProxy();
                // 获取Guard WebSite站点地址
                var url = GuardSiteUtils.GetLocalHostGuradWebSiteUrl();
                // 记录调试日志
                LogHelper.Debug("get guard site url :{0}", url);
                // 设置调用服务代理对象的HostURL属性值为Guard WebSite站点地址
                proxy.HostURL = url;
                // 调用Guard调用服务代理对象的TestConnected方法，调用Guard App服务的TestConnected方法
                var testResult = proxy.TestConnected();
                // 判断Guard调用服务代理对象的TestConnected方法调用结果
                if (!testResult.IsSuccessed)
                {
                    // 设置返回结果为失败
                    ret.Message = "the k3cloudguard site is can not connected.";
                    ret.IsSuccessed = false;
                }
                else
                {
                    // 设置返回结果为成功
                    ret.IsSuccessed = true;
                }
            }
            catch (Exception ex)
            {  
                // An exception from getting the URL or from the remote call is logged and turned
                // into a failure with a message distinct from the not-connected case, so the
                // caller receives a result rather than an exception.
                LogHelper.Error(ex, "notify call handle to guard site is error.");
                ret.Message = "the k3cloudguard site connected is failed.";
                ret.IsSuccessed = false;
            }
            // 返回测试结果
            return ret;
        }

        /// <summary>
        /// 调用Guard WebSite站点，实现Guard WebSite站点调用功能
        /// </summary>
        /// <param name="ctx">调用上下文，包含Guard WebSite站点调用所需的上下文信息</param>
        /// <param name="callInstruction">调用指令，包含Guard WebSite站点调用所需的操作指令和参数</param>
        /// <returns>启动Guard WebSite站点调用的异步工作任务的回馈</returns>
        public AsyncWrokerStartResult Call(Context ctx, CallInstruction callInstruction)
        {
            // Checks run in order and return at the first failure: caller creation, parameter
            // validation, start permission, worker creation; only after all pass is the worker
            // counted and started.
            LogHelper.Info(true,"GuardAppService call begin.ope:{0},paras:{1}", callInstruction.Ope,callInstruction.Paras.ToJsonString());

            // 创建启动Guard WebSite站点调用的异步工作任务的回馈
            var result = new AsyncWrokerStartResult()
            {
                IsSuccessed = false,
            };
            // A new OperactionCallerFactroy is passed to ServiceProvider.Current.GetService, and
            // whatever instance comes back creates the caller.
            var callerFactroy = Kingdee.BOS.DependencyInjection.ServiceProvider.Current.GetService<OperactionCallerFactroy>(new OperactionCallerFactroy());
            // 创建Guard WebSite站点调用操作的调用者
            var caller = callerFactroy.Create(ctx, callInstruction);
            // 判断Guard WebSite站点调用操作的调用者是否创建成功
            if (caller == null)
            {
                // 设置异步工作任务的回馈结果为失败
                result.Message = "the call parameter is invalid.";
                // A null caller ends the call as a failure with Code left at its default.
                LogHelper.Info(true,"GuardAppService call end,caller is null.ope:{0}", callInstruction.Ope);
                return result;
            }

            // 验证调用参数是否合法
            var validateResult = caller.ValidateParameter(ctx, callInstruction);
            // 判断调用参数是否合法
            if (!validateResult.IsSuccessed)
            {
                // 记录调试日志
                LogHelper.Debug("the call instruction validate is error.ope:{0},paras:{1}",callInstruction.Ope,callInstruction.Paras.ToJsonString());
                // The validator's code and message pass through unchanged, so the client sees why
                // validation failed.
                result.Code = validateResult.Code;
                // 设置异步工作任务的回馈结果
                result.Message = validateResult.Message;
                LogHelper.Info(true,"GuardAppService call end,call parameter is invalid.ope:{0}", callInstruction.Ope);
                return result;
            }

            // 判断数据中心是否可以启动工作
            var canStartWorkResult = CallerControllerHelper.IsCanStarWorker(ctx, callInstruction);
            // 判断是否可以启动工作的结果是否为空，并且是否成功
            if (canStartWorkResult == null || !canStartWorkResult.IsSuccessed)
            {
                // 设置异步工作任务的回馈结果为失败
                result.IsSuccessed = false;
                // 设置异步工作任务的回馈结果的回馈码
                result.Code = canStartWorkResult == null ? 0 : canStartWorkResult.Code;
                // 设置异步工作任务的回馈结果
                result.Message = canStartWorkResult == null ? "unknow system error.constract the adminstrator." : canStartWorkResult.Message;
                // Reaching here means permission was refused or the check returned null; the null
                // case gets code 0 and a generic message, so nothing is dereferenced on null.
                LogHelper.Info(true,"GuardAppService call end,can not start worker.ope:{0}", callInstruction.Ope);
                return result;
            }


            // 创建Guard WebSite站点调用操作的工作者
            var callProivder = CallWorkerProivderFactory.Create();
            // A null worker ends the call before anything is registered with WorkerManager or
            // counted.
            var callWoker = callProivder.GetCallWorker(ctx, callInstruction); ;
            // 判断Guard WebSite站点调用操作的工作者是否创建成功
            if (callWoker == null)
            {
                // 设置异步工作任务的回馈结果为失败
                result.IsSuccessed = false;
                result.Message = "can not create worker.";
                LogHelper.Info(true, "GuardAppService call begin,can not create worker.ope:{0}", callInstruction.Ope);
                return result;
            }

            // 如果工作者是可以设置回馈处理器的话
            if (callWoker is IWorkerCallBack)
            {
                // 创建工作者回馈处理器
                var callBackHandle = new Action<WorkerInfo, Kingdee.BOS.App.Guard.Worker.WorkerResult>((WorkerInfo w, Kingdee.BOS.App.Guard.Worker.WorkerResult r) =>
                {
                    // When the worker reports, this callback removes it from WorkerManager by its
                    // Id using the ctx captured from this call; errors are logged and swallowed so
                    // a failed removal does not throw back into the worker.
                    try
                    {
                        // 判断工作者信息是否为空
                        if (w != null)
                        {
                            // 获取工作者管理器
                            var workerManager = WorkerManager.GetWorkerManager();
                            // 从工作者管理器中删除工作者信息
                            workerManager.Remove(ctx, w.Id);
                        }
                    }
                    catch (Exception e)
                    {
                        // 记录错误日志
                        LogHelper.Error(e, "set caller run call back is error.");
                    }
                });
                // 设置工作者回馈处理器
                (callWoker as IWorkerCallBack).SetCallBackHandler(callBackHandle);
                // 获取工作者管理器
                var workerManager = WorkerManager.GetWorkerManager();
                // 将工作者添加到工作者管理器中
                workerManager.AddWorker(ctx, callWoker);


            }
            // Only workers implementing IWorkerCallBack were added to WorkerManager above, where
            // their callback later removes them; every worker is counted here, before Start and
            // whatever Start returns, and GetCallResult lowers the count when a poll finds the
            // handle's state completed.
            WorkerCounterHelper.Increment(ctx, callWoker);

            // 启动工作者
            var startReuslt = callWoker.Start();
            // 判断工作者启动结果是否失败
            if (!startReuslt.IsSuccessed)
            {
                // 设置异步工作任务的回馈结果为失败
                result.IsSuccessed = false;
                // 设置异步工作任务的回馈结果的默认回馈信息
                result.Message = "unknow system error.constract the adminstrator.";
                // 判断工作者启动结果的回馈信息是否为空
                if (!string.IsNullOrEmpty(startReuslt.Message))
                {
                    // 设置异步工作任务的回馈结果的回馈信息
                    result.Message = startReuslt.Message;
                }
                // 判断工作者启动结果的回馈码是否大于0
                if (startReuslt.Code > 0)
                {
                    // 设置异步工作任务的回馈结果的回馈码
                    result.Code = startReuslt.Code;
                }
            }
            else
            {
                // On success the worker Id becomes the handle for polling and fetching results; on
                // failure the generic message is replaced only by a non-empty worker message and
                // Code is copied only when above 0, e.g. a start result with Code 0 and empty
                // Message leaves Code at its default and keeps the generic text.
                result.Handle = callWoker.Id;
                result.IsSuccessed = true;
                
            }
            
            LogHelper.Info(true,"GuardAppService call end.ope:{0}", callInstruction.Ope);
            // The == match is case-sensitive, so only the exact text STARTUPDATE reloads the
            // detection items, and the reload runs whether or not the worker started; Detect, by
            // contrast, is matched ignoring case in GenerateDetectLogs.
            if (callInstruction.Ope == "STARTUPDATE")
            {
                DetectionItemInfoService detectionItemInfoService = new DetectionItemInfoService();
                detectionItemInfoService.Load();
            }
            // Log generation runs last, once the result is final, and catches its own exceptions,
            // so it cannot change what Call returns.
            GenerateDetectLogs(ctx, callInstruction, result);
            return result;
        }

        /// <summary>
        /// 停止调用，实现Guard WebSite站点调用停止功能
        /// </summary>
        /// <param name="ctx">调用上下文，包含Guard WebSite站点调用所需的上下文信息</param>
        /// <param name="handle">异步工作任务的唯一标识</param>
        /// <returns>停止调用的结果信息</returns>
        public ResultInfo StopCall(Context ctx,string handle)
        {
            // 判断上下文是否为空
            if (ctx == null)
            {
                // Without a context the stop fails at once, before any provider is created.
                return new ResultInfo()
                {   
                    IsSuccessed = false,    
                };
            }
            // 创建Guard WebSite站点调用操作的工作者提供器
            var callProivder = CallWorkerProivderFactory.Create();
            // 创建Guard WebSite站点调用操作的停止工作者
            var stopWoker = callProivder.GetStopCallWorker(ctx, handle);
            // 判断停止工作者是否创建成功
            if (stopWoker != null)
            {
                // 记录调试日志
                LogHelper.Debug("the data center call stop.dcName:{0},handle:{1}", ctx.DataCenterName, handle);
                // 启动停止工作者
                stopWoker.Start();
            }

            // Success is returned whenever ctx is non-null, including when no stop worker was
            // found for the handle.
            return new ResultInfo()
            {   
                IsSuccessed = true,    
            };
        }

        /// <summary>
        /// 获取调用结果，实现Guard WebSite站点调用结果获取功能
        /// </summary>
        /// <param name="ctx">调用上下文，包含Guard WebSite站点调用所需的上下文信息</param>
        /// <param name="handle">异步工作任务的唯一标识</param>
        /// <returns>异步工作任务的异步调用结果</returns>
        public AsyncWorkerResult GetCallResult(Context ctx,string handle)
        {
            var result = new AsyncWorkerResult();
            // 创建Guard WebSite站点调用操作的工作者结果池提供器
            var callProivder = CallWorkerProivderFactory.Create();
            // When the pool holds no state for the handle, the result is marked not completed with
            // only the handle filled in.
            var workerResultPool = callProivder.GetWorkerResultPool(ctx);
            // 获取Guard WebSite站点调用操作的工作者执行状态
            WorkerExecuteState state = workerResultPool.GetWorkerExecuteState(handle);
            // 判断工作者执行状态是否为空
            if (state == null)
            {
                // 设置异步工作任务的回馈结果为未完成
                result.IsCompleted = false;
                // 设置异步工作任务的唯一标识
                result.Handle = handle;
            }
            else
            {
                // The handle doubles as DetectionResultId, so the same string is later passed as
                // resultId to GetDetectionResult or GetRepairResult.
                result.DetectionResultId = handle;
                result.Handle = handle;
                result.IsCompleted = state.IsCompleted;
                result.IsSuccessed = state.IsSuccessed;
                result.Message = state.Message;
                result.Code = state.Code;

                if (state.IsCompleted)
                {
                    // Decrement runs on each poll that sees a completed state, set against the
                    // Increment made in Call before Start.
                    WorkerCounterHelper.Decrement(ctx, handle);
                }
                LogHelper.Debug("get the call worker result:{0}", KDObjectConverter.SerializeObject(result));
            }

            return result;
        }
        // 检测结果处理
        public DetectionCallResult GetDetectionResult(Context ctx,string resultId)
        {
            
                var proivder = CallWorkerProivderFactory.Create();
                var resultPool = proivder.GetWorkerResultPool(ctx);
                // The lookup happens before Refresh, and a resultId with no stored entry returns
                // null rather than an empty result.
                var resultState = resultPool.GetWorkerExecuteResult<DetectionCallResult>(resultId);
                resultPool.Refresh();
                if (resultState!=null)
                {
                    var result = resultState.Result;
                    return result;
                }
                return null;
      

   
        }
        // 修复结果处理
        public RepairCallResult GetRepairResult(Context ctx, string resultId)
        {
            var proivder = CallWorkerProivderFactory.Create();
            var resultPool = proivder.GetWorkerResultPool(ctx);
            // Same order as GetDetectionResult, typed as RepairCallResult: look up, then Refresh,
            // then null when nothing is stored for resultId.
            var resultState = resultPool.GetWorkerExecuteResult<RepairCallResult>(resultId);
            resultPool.Refresh();
            if (resultState != null)
            {
                var result = resultState.Result;
                return result;
            }
            return null;
        }

        /// <summary>
        /// 根据不同的api接口生成应对应的检测日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <param name="asyncWrokerStartResult"></param>
        private void GenerateDetectLogs(Context ctx, CallInstruction callInstruction, AsyncWrokerStartResult asyncWrokerStartResult)
        {
            Logger.Info("GUARD", $"callInstruction.Ope:{callInstruction.Ope}");
            // Only the Detect operation, matched ignoring case, produces logs; every call's
            // operation is still written to the GUARD log above.
            if (!StringUtils.EqualsIgnoreCase(callInstruction.Ope, "Detect"))
            {
                return;
            }
            try
            {
                // A failed start produces no detection logs.
                if (asyncWrokerStartResult.IsSuccessed)
                {
                    List<DetectionItemInfo> detectionItemInfos =
                        ServiceFactory.GetDetectionItemInfoService().GetAllDetectionItemInfos();
                    // The detect type name is derived from the instruction against the full list
                    // of detection items, and the same list is turned into a dictionary that is
                    // passed to ProcessAsyncWorker.
                    string detectTypeName =
                        GuardCycleUtil.ExtractDetectTypeName(callInstruction, detectionItemInfos);
                    Dictionary<string, DetectionItemInfo> detectionItemDict =
                        GuardCycleUtil.CreateDetectionItemDictionary(detectionItemInfos);

                    // ExecuteType is set to the fixed string "1" for logs produced through this
                    // path.
                    var guardCycleProcess = new GuardCycleProcess
                    {
                        ExecuteType = "1",
                        DetectTypeName = detectTypeName
                    };
                    
                    guardCycleProcess.ProcessAsyncWorker(ctx, asyncWrokerStartResult, detectionItemDict);
                }

            }
            catch (Exception e)
            {
                // Failures are logged with the context and swallowed, so Call still returns its
                // result.
                LoggerWithContext.Error(ctx, "GUARD", "GenerateDetectLogs failed: " + e.Message, e);
            }

        }

    }
}
