/*
 * Starts, follows and schedules Guard detection runs. GuardCycleProcess builds a "Detect" call
 * instruction from chosen detection items and starts a worker for it through AutoStartWorker.
 * ProcessAsyncWorker then polls the worker's result by its handle. It turns each item result into
 * a stored detail record plus an HTML detail file, and for automatic runs it messages the selected
 * notify users with pass and fail counts. The item dictionary filled by CreateCallInstruction must
 * be passed on to ProcessAsyncWorker, because detail records look up each item there by id.
 * GuardCycleTask checks a stored execute cycle, marks its status around a run and writes its next
 * execute time.
 */
using Kingdee.BOS.App.Guard.CallWorker;
using Kingdee.BOS.App.Guard.Data.Reader;
using Kingdee.BOS.App.Guard.Data.Writer;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Contracts;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Cycle;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Core.Utils;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.Entity.Enums;
using Kingdee.BOS.Guard.ServiceFacade;
using Kingdee.BOS.Log;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.MessageCenter.ServiceHelper;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.App.Guard.Cycle
{
    /// <summary>
    /// 实现指定检测解决方案的检测过程。
    /// </summary>
    public class GuardCycleProcess
    {
        /// <summary>
        /// 执行方式
        /// </summary>
        public string ExecuteType { get; set; }

        /// <summary>
        /// Copied into each stored detection result; item filtering in CreateCallInstruction uses
        /// its own detectTypeNames argument instead.
        /// </summary>
        public string DetectTypeName { get; set; }

        /// <summary>
        /// Read from the GuardCycleMaxWaitSeconds app setting on every access, with a default of
        /// 3600. A value that is present but not an integer makes TryParse yield 0 rather than the
        /// default.
        /// </summary>
        public int GuardCycleMaxWaitSeconds
        {
            get
            {
                int intResult = 3600;
                string configValue = KDConfiguration.Current.GetAppSettingItemValue("GuardCycleMaxWaitSeconds");
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(configValue))
                {
                    int.TryParse(configValue, out intResult);
                }

                return intResult;
            }
        }

        /// <summary>
        /// Follows the same rule as the wait limit, using the GuardCycleMaxIterations setting and a
        /// default of 1000; both limits are handed to the executor in ProcessAsyncWorker.
        /// </summary>
        public int GuardCycleMaxIterations
        {
            get
            {
                int intResult = 1000;
                string configValue = KDConfiguration.Current.GetAppSettingItemValue("GuardCycleMaxIterations");
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(configValue))
                {
                    int.TryParse(configValue, out intResult);
                }

                return intResult;
            }
        }

        /// <summary>
        /// 执行检测
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public AsyncWrokerStartResult AutoStartWorker(Context ctx, CallInstruction callInstruction)
        {
            LoggerWithContext.Info(ctx, "GUARD", string.Format("AutoStartWorker begin ope:{0},paras:{1}", callInstruction.Ope, callInstruction.Paras.ToJsonString()));
            var defResult = new AsyncWrokerStartResult() { IsSuccessed = false };
            // The factory picks a worker for the instruction; a null worker ends the call with a
            // failed result that carries no handle.
            var callFactory = CallWorkerProivderFactory.Create();
            IWorker worker = callFactory.GetCallWorker(ctx, callInstruction);
            if (worker == null)
            {
                defResult.IsSuccessed = false;
                defResult.Message = "can not create worker.";
                LoggerWithContext.Info(ctx, "GUARD", string.Format("AutoStartWorker call begin, can not create worker.ope:{0}", callInstruction.Ope));
                return defResult;
            }
            // Only workers that accept a callback are registered with the WorkerManager. The
            // callback is set before AddWorker and Start, so the worker removes itself from the
            // manager when its call finishes. Errors during that removal are logged, not thrown.
            if (worker is IWorkerCallBack)
            {
                var callWorker = worker as IWorkerCallBack;
                // 设置调用完成后的回调委托，用于清除缓存以及将Worker从工作区移除。
                callWorker.SetCallBackHandler((w, r) =>
                {
                    try
                    {
                        if (w != null)
                        {
                            var mgr = WorkerManager.GetWorkerManager();
                            mgr.Remove(ctx, w.Id);
                        }
                    }
                    catch (Exception e)
                    {
                        LoggerWithContext.Error(ctx, "GUARD", "set caller run call back is error.", e);
                    }
                });
                var manager = WorkerManager.GetWorkerManager();
                manager.AddWorker(ctx, worker);
            }

            // The counter is incremented before Start, whether or not the start succeeds.
            WorkerCounterHelper.Increment(ctx, worker);

            var workerStartResult = worker.Start();
            if (!workerStartResult.IsSuccessed)
            {
                defResult.IsSuccessed = false;
                //提供尽量友好的错误提示信息
                defResult.Message = "unknow system error.constract the adminstrator.";
                // The generic message stays only when the worker supplies none. The worker's code
                // is copied only when it is positive; otherwise defResult keeps its default code.
                if (!string.IsNullOrEmpty(workerStartResult.Message))
                {
                    defResult.Message = workerStartResult.Message;
                }
                if (workerStartResult.Code > 0)
                {
                    defResult.Code = workerStartResult.Code;
                }
            }
            else
            {
                // The handle is the worker id, which ProcessAsyncWorker passes to GetCallResult to
                // fetch the outcome.
                defResult.Handle = worker.Id;
                defResult.IsSuccessed = true;
            }
            LoggerWithContext.Info(ctx, "GUARD", string.Format("AutoStartWorker end.ope:{0}", callInstruction.Ope));
            return defResult;
        }

        /// <summary>
        /// 处理异步结果
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="startResult"></param>
        /// <param name="dectionItemDic"></param>
        public void ProcessAsyncWorker(Context ctx, AsyncWrokerStartResult startResult, Dictionary<string, DetectionItemInfo> dectionItemDic)
        {
            // Both limits are read from configuration each time this method runs.
            var tryAsyncExecuteOperator = new AsyncOperationExecutor(GuardCycleMaxWaitSeconds, GuardCycleMaxIterations);
            var guardAppService = ServiceFactory.GetGuardAppService();

            tryAsyncExecuteOperator.Execute(() =>
            {
                // Returns null while the call is not completed. Once it completes, the detection
                // result is processed and stored inside this polling delegate, so storage does not
                // depend on the success handler below.
                var workResult = guardAppService.GetCallResult(ctx, startResult.Handle);
                if (workResult.IsCompleted)
                {
                    return ProcessDetectionResult(ctx, guardAppService, workResult, dectionItemDic);
                }

                return null;
            }, result =>
            {
                // Notifications go out only for automatic runs. Other execution types still store their
                // results but send no message.
                if (result.IsSuccessed && StringUtils.EqualsIgnoreCase(ExecuteType, GuardExecuteType.AutoExcute.ToString()))
                {
                    ProcessSuccess(ctx, result);
                }
            }, ex =>
            {
                // Exceptions from the executor are only logged under "BAS"; nothing reaches the
                // caller.
                LoggerWithContext.Error(ctx, "BAS", "GuardCycleService ProcessAsyncWorker fail:" + ex.Message, ex);
            });

        }

        /// <summary>
        /// 构建检测的Instruct
        /// </summary>
        /// <param name="allDetectItem"></param>
        /// <param name="detectTypeNames">检测类型</param>
        /// <returns></returns>
        public CallInstruction CreateCallInstruction(IEnumerable<DetectionItemInfo> allDetectItem, string detectTypeNames, Dictionary<string, DetectionItemInfo> dectionItemDic)
        {
            var instruct = new CallInstruction()
            {
                Ope = "Detect",
                Paras = new Dictionary<string, string>()
            };
            JSONArray detectitemids = new JSONArray();
            if (allDetectItem != null)
            {
                foreach (var item in allDetectItem)
                {
                    // A null or empty detectTypeNames selects every item. Otherwise the match is a
                    // substring test on the whole string. For example, "Database,Network" selects
                    // an item of type "Database", and also any type name that is a substring of
                    // it, such as "Net".
                    if (string.IsNullOrEmpty(detectTypeNames) || detectTypeNames.Contains(item.DetectTypeName))
                    {
                        detectitemids.Add(item.Id);
                        // The dictionary belongs to the caller and is read later by
                        // CreateGuardDetectDetail. A repeated id keeps its first entry, but the id
                        // is still appended to the list again.
                        if (!dectionItemDic.ContainsKey(item.Id))
                        {
                            dectionItemDic.Add(item.Id, item);
                        }
                    }
                }
                
            }
            // Ids are comma-joined, so items "a" and "b" give "a,b"; with no matching items the
            // value is an empty string.
            instruct.Paras.Add("ids", string.Join(",", detectitemids));

            return instruct;
        }

        /// <summary>
        /// 处理检测结果
        /// </summary>
        /// <param name="guardAppService"></param>
        /// <param name="asyncWorkerResult"></param>
        /// <returns></returns>
        private ResultInfo<GuardDetectResult> ProcessDetectionResult(Context ctx, IGuardAppService guardAppService, AsyncWorkerResult asyncWorkerResult, Dictionary<string, DetectionItemInfo> dectionItemDic)
        {
            ResultInfo<GuardDetectResult> resultInfo = new ResultInfo<GuardDetectResult>();
            // Records when the completed result is processed, not when the detection itself ran.
            DateTime detectTime = DateTime.Now; //检测时间
            var detectionResult = guardAppService.GetDetectionResult(ctx, asyncWorkerResult.DetectionResultId);
            // A missing or unsuccessful detection result returns a failed ResultInfo without
            // writing anything, so no notification follows.
            if (detectionResult == null || !detectionResult.IsSuccessed)
            {
                resultInfo.IsSuccessed = false;
                resultInfo.Message = "检测失败或无检测结果";
                return resultInfo;
            }
            // The overall Result is "1" when at least one item result is unsuccessful and "0"
            // otherwise; for example, three items with one failure give "1".
            var guardDetectResult = new GuardDetectResult()
            {
                ExecuteType = ExecuteType,
                WorkId = asyncWorkerResult.Handle,
                Result = detectionResult.ItemResults.Exists(x => { return !x.IsSuccessed; }) ? "1" : "0",
                DetectTime = detectTime,
                DetectDetail = new List<GuardDetectDetail>(),
                DetectTypeName = DetectTypeName
            };
            foreach (var itemResult in detectionResult.ItemResults)
            {
                GuardDetectDetail detail = CreateGuardDetectDetail(itemResult, dectionItemDic);
                guardDetectResult.DetectDetail.Add(detail);
            }
            //生成服务端详情文件地址，传入详情数据，生成详情文件，并生成文件的网页地址用于消息通知网页地址
            DetailHtmlGenerator htmlGenerator = new DetailHtmlGenerator(ctx, guardDetectResult.DetectDetail, string.Empty);
            // The returned location is kept in DetailLog, and PrepareMessageInfo takes the part
            // after its last '/' as the message link key.
            guardDetectResult.DetailLog = htmlGenerator.GenerateHtmlFile();

            var writer = new GuardCycleWriter(ctx);
            // The record is written before returning, so it exists even when no notification is
            // sent.
            writer.AddGuardDetectResult(guardDetectResult);
            resultInfo.IsSuccessed = true;
            resultInfo.Result = guardDetectResult;
            return resultInfo;
        }

        /// <summary>
        /// 创建检测存储的子实体模型
        /// </summary>
        /// <param name="itemResult"></param>
        /// <param name="dectionItemDic"></param>
        /// <returns></returns>
        private GuardDetectDetail CreateGuardDetectDetail(ItemDetectionResult itemResult, Dictionary<string, DetectionItemInfo> dectionItemDic)
        {
            // Every dictionary lookup uses the item result id, so an id not added by
            // CreateCallInstruction makes the indexer throw KeyNotFoundException. Begin and end
            // times are clamped by ConvertValidateTime, and RepairLink stays empty when
            // RepairStatus is 0.
            GuardDetectDetail detail = new GuardDetectDetail()
            {
                BeginTime = ConvertValidateTime(itemResult.BeginTime),
                EndTime = ConvertValidateTime(itemResult.EndTime),
                DetailResult = ObjectUtils.GetString(itemResult.Status),
                DetectName = dectionItemDic[itemResult.Id].Name,
                DetectNumber = ObjectUtils.GetString(dectionItemDic[itemResult.Id].Data["number"]),
                ItemId = itemResult.Id,
                DetectTypeName = ObjectUtils.GetString(dectionItemDic[itemResult.Id].Data["checkCategoryDesc"]),
                RepairSuggest = ObjectUtils.GetString(itemResult.RepairStatus),
                RepairLink = itemResult.RepairStatus == 0 ? string.Empty : ObjectUtils.GetString(dectionItemDic[itemResult.Id].Data["symptomDetail"]),
                DetectDsc = ObjectUtils.GetString(dectionItemDic[itemResult.Id].Data["symptomDesc"]),
                Message = itemResult.Message,
                ErrorMessage = itemResult.ErrorMessage
            };
            // Statuses "1" and "0" are the ones PrepareMessageInfo counts as passed. For them the
            // repair suggestion is reset to "0" and the link is cleared, even when RepairStatus
            // was nonzero.
            if (StringUtils.EqualsIgnoreCase(detail.DetailResult, "1") || StringUtils.EqualsIgnoreCase(detail.DetailResult, "0"))
            {
                detail.RepairSuggest = "0";
                detail.RepairLink = string.Empty;
            }
            return detail;
        }

        /// <summary>
        /// 处理成功后的消息通知
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="result"></param>
        private void ProcessSuccess(Context ctx, ResultInfo<GuardDetectResult> result)
        {
            LoggerWithContext.Info(ctx, "GUARD", "GuardCycleService ProcessAsyncWorker Success.");
            //1 查询检测结果的消息通知用户
            NotifyUsersAboutResult(ctx, result);
        }

        /// <summary>
        /// 循环执行，检测结果通知相应用户
        /// </summary>
        /// <param name="result"></param>
        private void NotifyUsersAboutResult(Context ctx, ResultInfo<GuardDetectResult> result)
        {
            GuardCycleReader guardCycleReader = new GuardCycleReader(ctx);
            var notifyUserList = guardCycleReader.GetNotifyUserCol();
            // Only users marked as selected are notified; with none selected, no message is built
            // or sent.
            var notifyUsers = notifyUserList.FindAll(x => { return x.IsSelected; });
            if (notifyUsers != null && notifyUsers.Count > 0)
            {
                var massInfo = PrepareMessageInfo(ctx, result, notifyUsers);
                // The message is handed off for asynchronous sending, so this method does not wait
                // for delivery.
                MessageSendServiceHelper.AsyncSendSimpleTextMessage(ctx, massInfo);
            }
        }

        /// <summary>
        /// 准备图文消息通知发送信息
        /// </summary>
        /// <param name="result"></param>
        /// <param name="notifyUsers"></param>
        /// <returns></returns>
        private SimpleTextMessageSendInfo PrepareMessageInfo(Context ctx,ResultInfo<GuardDetectResult> result, List<NotifyUser> notifyUsers)
        {
            List<GuardDetectDetail> details = result.Result.DetectDetail;
            List<long> notifyIds = notifyUsers.Select(notifier => notifier.UserId).ToList();
            int total = details.Count;
            // DetailResult "1" or "0" counts as passed, "-1" as not passed and "2" as failed; any
            // other status counts only in the total. For example, statuses "1", "0", "-1", "2" and
            // "3" give total 5, passed 2, not passed 1 and failed 1.
            int passed = details.Count(x => { return x.DetailResult == "1" || x.DetailResult == "0"; });
            int failed = details.Count(x => { return x.DetailResult == "-1"; });
            int err = details.Count(x => { return x.DetailResult == "2"; });
            
            LocaleValue titleL = new LocaleValue();
            LocaleValue contentL = new LocaleValue();
            // Title and content are loaded once for each of LCIDs 2052, 1033 and 3076 by passing
            // that culture's name. Title and Content in the message below use the plain
            // LoadKDString form.
            titleL[2052] = ResManager.LoadResFormat("星空卫士自动检测", "00227127030050664", new CultureInfo(2052).Name);
            titleL[1033] = ResManager.LoadResFormat("星空卫士自动检测", "00227127030050664", new CultureInfo(1033).Name);
            titleL[3076] = ResManager.LoadResFormat("星空卫士自动检测", "00227127030050664", new CultureInfo(3076).Name);

            contentL[2052] = string.Format(ResManager.LoadResFormat("共执行{0}个检测项：检测通过{1}个，检测不通过{2}个，检测失败{3}个", "00227127030050665", new CultureInfo(2052).Name), total, passed, failed, err);
            contentL[1033] = string.Format(ResManager.LoadResFormat("共执行{0}个检测项：检测通过{1}个，检测不通过{2}个，检测失败{3}个", "00227127030050665", new CultureInfo(1033).Name), total, passed, failed, err);
            contentL[3076]  = string.Format(ResManager.LoadResFormat("共执行{0}个检测项：检测通过{1}个，检测不通过{2}个，检测失败{3}个", "00227127030050665", new CultureInfo(3076).Name), total, passed, failed, err);

            // LinkPKId is the part of DetailLog after its last '/', so "logs/abc.html" gives
            // "abc.html". With no '/', LastIndexOf returns -1 and the whole string is kept.
            SimpleTextMessageSendInfo messageInfo = new SimpleTextMessageSendInfo()
            {
                MsgType = 1,//消息 ，老系统消息代码为1
                Level = 1,//优先级 1：一般；2：高；3：紧急
                Channels = new int[] { 1 }, //消息发送方式：消息中心
                SenderId = Kingdee.BOS.Core.FormConst.AdministratorID, //发送人为管理员
                ReceiverIds = notifyIds.ToArray(), //通知人
                SourceNumber = "SYS_XXLY14",//消息源应用编码
                LinkPKId = result.Result.DetailLog.Substring(result.Result.DetailLog.LastIndexOf('/') + 1),
                Title = ResManager.LoadKDString("星空卫士自动检测", "00227127030050664"),
                Content = string.Format(ResManager.LoadKDString("共执行{0}个检测项：检测通过{1}个，检测不通过{2}个，检测失败{3}个", "00227127030050665"), total, passed, failed, err),
                Title_L = titleL,
                Content_L = contentL
            };
            
            return messageInfo;
        }

        /// <summary>
        /// 转换时间有效性
        /// 处理检测结果中存在BeginTime-EndTime非法日期时间
        /// 数据库时间有效性不满足，将跟日期
        /// </summary>
        /// <param name="inputTime">传入</param>
        /// <returns>返回时间有效的日期时间</returns>
        private DateTime ConvertValidateTime(DateTime inputTime)
        {
            // Clamps the time into the SQL Server datetime range, so DateTime.MinValue becomes
            // 1753-01-01. The upper bound is midnight at the start of 9999-12-31, so any later
            // time on that day also becomes that midnight.
            DateTime sqlMin = new DateTime(1753, 1, 1);
            DateTime sqlMax = new DateTime(9999, 12, 31);
            if (inputTime < sqlMin)
            {
                inputTime = sqlMin;
            }
            else if (inputTime > sqlMax)
            {
                inputTime = sqlMax;
            }
            return inputTime;
        }

    }

    /// <summary>
    /// Runs one scheduled cycle. It reads the stored cycle, returns early on public cloud or when
    /// the cycle is not ready, and otherwise runs detection between status updates.
    /// </summary>
    public class GuardCycleTask
    {
        /// <summary>
        /// 获取上下文
        /// </summary>
        public Context Context
        {
            get;
            set;
        }

        public GuardCycleTask(Context ctx)
        {
            Context = ctx;
        }

        public void AutoExecute()
        {
            GuardCycleReader cycleReader = new GuardCycleReader(this.Context);
            GuardCycleWriter cycleWriter = new GuardCycleWriter(this.Context);
            // The cycle is read before the public cloud check, so that read happens even when the
            // method then returns.
            GuardExecuteCycle guardExeCycle = cycleReader.Reader();

            //公有云不执行
            var isCloud = Kingdee.BOS.ServiceHelper.DataCenterService.IsPublicCloud();
            if(isCloud)
            {
                return;
            }
            if (IsReady(guardExeCycle))
            {
                try
                {
                    // The status is set to Runing ("1") before detection and back to Disable
                    // ("0", not running) afterwards, so the cycle is ready again at its next
                    // execute time.
                    UpdateGuardCycleStatus(cycleWriter, guardExeCycle, ExecuteStatus.Runing);
                    DoAutoExecute();
                    UpdateGuardCycleStatus(cycleWriter, guardExeCycle, ExecuteStatus.Disable);
                    // The next execute time is written only after a run that does not throw. On an
                    // exception the status becomes Failed ("2"), so the cycle is ready again.
                    UpdateGuardCycleExecuteTime(cycleWriter, guardExeCycle);
                }
                catch (Exception ex)
                {
                    Kingdee.BOS.Log.Logger.Error("GUARD", string.Format("GuardAutoExecute ERROR:{0}", ex.Message), ex);
                    UpdateGuardCycleStatus(cycleWriter, guardExeCycle, ExecuteStatus.Failed);
                }
            }
        }

        private void DoAutoExecute()
        {
            IGuardCycleService guardCycleService = ServiceFactory.GetGuardCycleService();
            // Starts automatic detection through the cycle service for this task's context,
            // passing an empty string as the second argument.
            guardCycleService.AutoExecuteCycle(this.Context, "");
        }

        /// <summary>
        /// 当检测调度时间发生改变时候更新下一次的调度时间
        /// </summary>
        /// <param name="guardExeCycle"></param>
        public void UpdateGuardCycleExecuteTime(GuardCycleWriter cycleWriter, GuardExecuteCycle guardExeCycle)
        {
            // The schedule object is chosen by unit. Day loads empty data, Week loads WeekDays and
            // Month loads MonthDays; any other unit loads nothing before the next time is
            // computed.
            GuardScheduleTime sTime = GuardScheduleTime.GetInstance(guardExeCycle.Unit);
            switch (guardExeCycle.Unit)
            {
                case ExecuteIntervalUnit.Day:
                    sTime.LoadData(string.Empty);
                    break;
                case ExecuteIntervalUnit.Week:
                    sTime.LoadData(guardExeCycle.WeekDays);
                    break;
                case ExecuteIntervalUnit.Month:
                    sTime.LoadData(guardExeCycle.MonthDays);
                    break;
                default:
                    break;
            }
            // The next time is derived from the configured ExecuteTime and the current time, then
            // written back through the writer.
            DateTime nextExecuteTime = sTime.GetNextDateTime(guardExeCycle.ExecuteTime, DateTime.Now);
            cycleWriter.UpdateCycleExecuteTime(guardExeCycle, nextExecuteTime);
        }

        /// <summary>
        /// 检查检查调度是否就绪
        /// </summary>
        /// <param name="guardExeCycle"></param>
        /// <returns></returns>
        public bool IsReady(GuardExecuteCycle guardExeCycle)
        {
            bool isReady = false;
            // A missing cycle, a blank id, an unset ExecuteTime or unit None is never ready.
            if (guardExeCycle == null ||
                ObjectUtils.IsNullOrEmptyOrWhiteSpace(guardExeCycle.Id) ||
                guardExeCycle.ExecuteTime == DateTime.MinValue ||
                guardExeCycle.Unit == ExecuteIntervalUnit.None)
            {
                return isReady;
            }
            DateTime timeNow = DateTime.Now;
            //当前状态为初始化状态，且定时在时间内
            bool inited = (guardExeCycle.Status == "0"
                    && guardExeCycle.ExecuteTime <= timeNow);
            //当前状态为1，且定时时间至少超过24小时
            bool disableAndOverTime = (guardExeCycle.Status == "1"
                && guardExeCycle.ExecuteTime.AddDays(1) <= timeNow);
            //当前状态为失败，且定时在时间内
            bool failed = (guardExeCycle.Status == "2"
                    && guardExeCycle.ExecuteTime <= timeNow);
            //当前不存在结束时间
            bool noEndTime = guardExeCycle.EndTime == DateTime.MinValue;
            //存在结束时间，并且未到结束时间
            bool beforeEndTime = guardExeCycle.EndTime != DateTime.MinValue && guardExeCycle.EndTime > timeNow;
            //无结束日期
            bool noEndDate = !guardExeCycle.IsEndDate;
            // A cycle is ready only when it is enabled, its status condition holds, and it has no
            // end date, no end time, or an end time still ahead. Statuses other than "0", "1" and
            // "2" never qualify. Status "1" needs ExecuteTime a full day past, so a cycle still
            // marked running with ExecuteTime 08:00 yesterday is ready at 09:00 today but not at
            // 07:00. A cycle with IsEndDate set and EndTime an hour ago is not ready.
            if (guardExeCycle.IsEnable)
            {
                //结束时间，启动检测
                if (inited || failed || disableAndOverTime)
                {
                    //不存在结束日期或者当前日期在结束时间之前
                    if (noEndDate || noEndTime || beforeEndTime)
                    {
                        isReady = true;
                    }
                }
            }
            return isReady;
        }

        public bool UpdateGuardCycleStatus(GuardCycleWriter cycleWriter, GuardExecuteCycle guardExeCycle, ExecuteStatus status)
        {
            // Writes the enum's integer value as a string, so Failed becomes "2", and returns the
            // writer's success flag.
            bool isSuccess = cycleWriter.SetGuardCycleStatus(guardExeCycle, ((int)status).ToString());
            return isSuccess;
        }
    }
}
