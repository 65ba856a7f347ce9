/*
 * Service facade over the guard cycle settings and automatic detection runs. Each call creates a
 * new GuardCycleReader or GuardCycleWriter for the given context, so no state is kept between
 * calls. AutoExecuteCycle filters all detection items by check point and database type and builds
 * a call instruction from them. It then starts an asynchronous worker and, only if the start
 * succeeds, passes the worker and an id-keyed item dictionary on for processing.
 */
using Kingdee.BOS.App.Guard.Cycle;
using Kingdee.BOS.App.Guard.Data.Reader;
using Kingdee.BOS.App.Guard.Data.Writer;
using Kingdee.BOS.App.Guard.Utils;
using Kingdee.BOS.Guard.Contracts;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Cycle;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.Entity.Enums;
using Kingdee.BOS.Util;
using System.Collections.Generic;


namespace Kingdee.BOS.App.Guard
{
    public class GuardCycleService : IGuardCycleService
    {

        /// <summary>
        /// 获取数据归集消息对象。
        /// </summary>
        /// <returns></returns>
        public NotifyUserCollection GetNotifyUser(Context ctx)
        {
            GuardCycleReader reader = new GuardCycleReader(ctx);
            return reader.GetNotifyUserCol();
        }

        public GuardExecuteCycle GetExcuteCycle(Context ctx)
        {
            GuardCycleReader reader = new GuardCycleReader(ctx);
            return reader.Reader();
        }

        public ResultInfo SetExcuteCycle(Context ctx, GuardExecuteCycle guardExecuteCycle)
        {
            if (guardExecuteCycle == null)
            {
                // A null cycle is reported as a failed result instead of being thrown.
                return new ResultInfo() { IsSuccessed = false, Message = "GuardExecuteCycle is null." };
           }
            GuardCycleWriter guardCycleWriter = new GuardCycleWriter(ctx);
            ResultInfo resultInfo = new ResultInfo();
            // The writer returns the saved record's id; an empty or whitespace id counts as a
            // failed save, and the schedule status is then left unchanged.
            string id = guardCycleWriter.AddOrUpdateGuardExeCyle(guardExecuteCycle);
            if (!string.IsNullOrWhiteSpace(id))
            {
                resultInfo.IsSuccessed = true;
            }
            else
            {
                resultInfo.IsSuccessed = false;
                resultInfo.Message = "Failed to add or update GuardExecuteCycle.";
                return resultInfo;
            }
            // An enabled cycle writes status "0" and a disabled one "1". This happens only after
            // the cycle itself has been saved.
            string status = guardExecuteCycle.IsEnable ? "0" : "1";
            guardCycleWriter.UpdateGuardScheduleStatus(status);
            return resultInfo;
        }
        public List<GuardDetectResult> GetAllDetectLog(Context ctx)
        {
            GuardCycleReader reader = new GuardCycleReader(ctx);
            return reader.GetAllDetectResult();
        }

        /// <summary>
        /// The returned ResultInfo tells whether the detection run started; its results are
        /// recorded when the run completes.
        /// </summary>
        public ResultInfo AutoExecuteCycle(Context ctx, string detectTypeNames)
        {
            ResultInfo result = new ResultInfo();


            //获取所有检测项
            List<DetectionItemInfo> allDetectItem = ServiceFactory.GetDetectionItemInfoService().GetAllDetectionItemInfos();
            // 不执行与检测节点相关的检测项
            allDetectItem = allDetectItem.FindAll(x => x.CheckPoint != "1");
            // 根据当前数据库类型，过滤检测项绑定的数据库类型
            if (ctx.DatabaseType == DatabaseType.Oracle)
            {
                // On Oracle, items bound to database type "1" are dropped; on any other database,
                // items bound to "0" are dropped. Items with any other value are kept in both
                // cases.
                allDetectItem = allDetectItem.FindAll(x => x.DatabaseType != "1");
            }
            else
            {
                allDetectItem = allDetectItem.FindAll(x => x.DatabaseType != "0");
            }
            // Built from the filtered list, so it holds only items that passed both filters; a
            // repeated Id makes ToDictionary throw.
            Dictionary<string, DetectionItemInfo> allDetectItemDictionary = GuardCycleUtil.CreateDetectionItemDictionary(allDetectItem);
            // An empty or whitespace type-name list is recorded under the full-check label.
            GuardCycleProcess process = new GuardCycleProcess
            {
                ExecuteType = GuardExecuteType.AutoExcute.ToString(),
                DetectTypeName = ObjectUtils.IsNullOrEmptyOrWhiteSpace(detectTypeNames) ? "全面检测" : detectTypeNames
            };
            CallInstruction callInstruction = process.CreateCallInstruction(allDetectItem, detectTypeNames, allDetectItemDictionary);
            AsyncWrokerStartResult asyncWrokerStartResult = process.AutoStartWorker(ctx, callInstruction);
            result.IsSuccessed = asyncWrokerStartResult.IsSuccessed;
            result.Message = asyncWrokerStartResult.Message;

            // If the start fails, no worker is processed and the start message is returned
            // unchanged.
            if (asyncWrokerStartResult.IsSuccessed == true)
            {
                process.ProcessAsyncWorker(ctx, asyncWrokerStartResult, allDetectItemDictionary);
            }
            return result;
        }
    }
}
