/*
 * Runs detection items one after another and turns the outcome into a DetectionCallResult with one
 * entry per requested id. ExecuteItems loads the item infos and passes them to
 * DoDetectionItemsCheck. That method calls DoItemCheck for each item and reports progress through
 * the inherited ProgressHandler. FillItemResult then aligns the results with the requested ids.
 * The inherited IsStoping flag is checked before each item; stopping ends the loop early, and
 * items never reached are filled in as failed with DetectionOvertime.
 */
using Kingdee.BOS.App.Guard.DetectionProvider;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Linq;

namespace Kingdee.BOS.App.Guard.Caller
{
    /// <summary>
    /// 检测数据操作.
    /// </summary>
    public class DetectOperactionCaller : AbstractDetectOperactionCaller, IOperactionCaller
    {
        /// <summary>
        /// Runs the detection items synchronously and returns a caller result marked successful
        /// unless the call was stopped; per-item failures are carried inside the
        /// DetectionCallResult, not in the outer flag.
        /// </summary>
        public override ResultInfo<object> ExecuteItems(Context ctx, CallInstruction callInstruction, List<string> itemIds)
        {
            // Starts out successful; only the stop flag checked at the end can turn it false.
            ResultInfo<object> callerResult = new ResultInfo<object>() { IsSuccessed = true };
            LogHelper.Debug("the detect operaction call begin.");
            // With no ids, no detection runs and no elapsed time is set.
            if (ListUtils.IsEmpty(itemIds))
            {
                callerResult.Result = new DetectionCallResult() { IsSuccessed = true, ItemResults = new List<ItemDetectionResult>() };
                return callerResult;
            }
            Stopwatch totalStopwatch = new Stopwatch();
            totalStopwatch.Start();
            DetectionCallResult detectionCallResult = null;
            var detectionInfos = (new DetectionItemInfoService()).GetDetectionItemInfos(itemIds);
            // An exception from the whole check is logged and leaves detectionCallResult null,
            // which the next step replaces.
            try
            {
                detectionCallResult = DoDetectionItemsCheck(ctx, detectionInfos);
            }
            catch (System.Exception erro)
            {
                LogHelper.Info("the detection items check run is error.msg:{0}", erro.Message);
                LogHelper.Info(true, "the detection items check run is error.msg:{0},stack:{1}", erro.Message, erro.ToString());
            }
            // The replacement has no item results, so FillItemResult marks every requested id as
            // failed with DetectionOvertime.
            if (detectionCallResult == null) detectionCallResult = new DetectionCallResult() { IsSuccessed = false, ItemResults = new List<ItemDetectionResult>() };
            // FillItemResult returns the same instance it is given here, with its ItemResults
            // replaced.
            detectionCallResult = FillItemResult(detectionCallResult, itemIds);
            // Elapsed time covers loading the infos, all item checks and the fill step.
            detectionCallResult.ElapsedMS = totalStopwatch.ElapsedMilliseconds;
            callerResult.IsSuccessed = !IsStoping;
            callerResult.Result = detectionCallResult;
            totalStopwatch.Stop();
            return callerResult;
        }

        /// <summary>
        /// Rebuilds ItemResults in the order of itemIds. For each id it takes the first existing
        /// result with a matching Id, or adds a failed DetectionOvertime placeholder. Results whose
        /// Id was not requested are dropped, and a repeated id gets the same result object twice.
        /// IsPartSuccessed is cleared when any entry failed but is never set true here. For
        /// example, ids [a, b, c] with results for a (passed) and c (failed) yield [a, placeholder
        /// b, c] and IsPartSuccessed false.
        /// </summary>
        protected DetectionCallResult FillItemResult(DetectionCallResult detectionCallResult, List<string> itemIds)
        {
            // An empty id list leaves the result untouched, even when it is null.
            if (ListUtils.IsEmpty(itemIds))
            {
                return detectionCallResult;
            }
            if (detectionCallResult == null)
            {
                detectionCallResult = new DetectionCallResult();
                detectionCallResult.ItemResults = new List<ItemDetectionResult>();
            }
            List<ItemDetectionResult> existResults = detectionCallResult.ItemResults;
            if (existResults == null)
            {
                existResults = new List<ItemDetectionResult>();
                detectionCallResult.ItemResults = existResults;
            }
            List<ItemDetectionResult> itemResults = new List<ItemDetectionResult>();
            foreach (string itemId in itemIds)
            {
                ItemDetectionResult itemResult = existResults.FirstOrDefault(c => c.Id == itemId);
                if (itemResult == null)
                {
                    itemResult = new ItemDetectionResult()
                    {
                        Id = itemId,
                        IsDetail = true,
                        IsSuccessed = false,
                        RepairStatus = 0,
                        Status = -1,
                        Code = RepairStateCode.DetectionOvertime
                    };
                }
                itemResults.Add(itemResult);
                if (!itemResult.IsSuccessed)
                {
                    detectionCallResult.IsPartSuccessed = false;
                }
            }
            detectionCallResult.ItemResults = itemResults;
            return detectionCallResult;
        }

        public DetectionCallResult DoDetectionItemsCheck(Context ctx, List<DetectionItemInfo> detectionItemInfos)
        {
            // progressResult and the returned object share one DetectionCallResult and its
            // itemResults list, so each progress report carries every item finished so far.
            ResultInfo<object> progressResult = new ResultInfo<object>() { IsSuccessed = true };
            List<ItemDetectionResult> itemResults = new List<ItemDetectionResult>();
            DetectionCallResult detectionCallResult = new DetectionCallResult();
            detectionCallResult.ItemResults = itemResults;
            progressResult.Result = detectionCallResult;
            ProgressBar progressBar = new ProgressBar();
            // An empty list returns before IsSuccessed is set and without using the progress bar.
            if (ListUtils.IsEmpty(detectionItemInfos))
            {
                return detectionCallResult;
            }
            LogHelper.Debug("the detect operaction detection count:{0}.", detectionItemInfos.Count);
            // The bar's maximum is the item count, and the bar advances once per checked item.
            progressBar.SetMaxValue(detectionItemInfos.Count);
            IDetectionItemTypeProvider typeProvider = DetectionItemProviderFactory.CreateTypeProvider();
            DetectionContext detectionContext = new DetectionContext() { DataCenterContext = ctx };
            Stopwatch itemStopwatch = new Stopwatch();
            itemStopwatch.Start();
            foreach (DetectionItemInfo detectionItemInfo in detectionItemInfos)
            {
                // The flag is checked before each item, so a stop takes effect only between items;
                // items not reached get no entry here.
                if (IsStoping)
                {
                    break;
                }
                // Restarting for each item makes ElapsedMS the time of this item's check alone.
                itemStopwatch.Restart();
                ItemDetectionResult itemResult = DoItemCheck(detectionContext, detectionItemInfo, typeProvider);
                if (itemResult == null)
                {
                    itemResult = new ItemDetectionResult()
                    {
                        Id = detectionItemInfo.Id,
                        IsDetail = true,
                        IsSuccessed = false,
                        RepairStatus = 0,
                        Status = -1,
                        Code = RepairStateCode.DetectionOvertime,
                        Message = "the detection check is error."
                    };
                }
                itemResult.ElapsedMS = itemStopwatch.ElapsedMilliseconds;
                itemResults.Add(itemResult);
                // The handler is called after the item is added and before Increase, and it may
                // drop the report if its interval has not passed.
                progressBar.SetResult(progressResult);
                if (ProgressHandler != null)
                {
                    ProgressHandler.SetProgressStatus(progressBar);
                }
                progressBar.Increase();
            }
            // This is set true after the loop even when a stop cut the loop short; the outcome of
            // each item is in ItemResults.
            detectionCallResult.IsSuccessed = true;
            progressResult.Result = detectionCallResult;
            progressBar.SetEnd();
            itemStopwatch.Stop();
            return detectionCallResult;
        }

        /// <summary>
        /// Turns one item's detector outcome into an ItemDetectionResult. A missing type name, a
        /// missing detector, a null result and an exception each give a failed entry with its own
        /// code. A detector result has its success, status, repair status and message copied, but
        /// not its code. BeginTime is taken before the detector lookup and EndTime right after
        /// Check returns; when no Check completes, EndTime stays at the start time.
        /// </summary>
        private ItemDetectionResult DoItemCheck(DetectionContext detectionContext, DetectionItemInfo detectionItemInfo, IDetectionItemTypeProvider detectionItemTypeProvider)
        {
            DateTime beginTime = DateTime.Now;
            DateTime endTime = DateTime.Now;
            // Without a type name, no detector is looked up and the entry fails with
            // DetectionOvertime.
            if (StringUtils.IsEmpty(detectionItemInfo.DetectTypeName))
            {
                return new ItemDetectionResult()
                {
                    Id = detectionItemInfo.Id,
                    IsDetail = true,
                    IsSuccessed = false,
                    RepairStatus = 0,
                    Status = -1,
                    Code = RepairStateCode.DetectionOvertime,
                    Message = "the detection type name is empty.",
                    BeginTime = beginTime,
                    EndTime = endTime
                };
            }
            ItemDetectionResult itemResult = null;
            try
            {
                // The type provider resolves the detector from the item info; a null detector
                // becomes a DetectionUncertain failure below.
                IDetector detector = detectionItemTypeProvider.GetDetector(detectionItemInfo);
                LogHelper.Info(true, "the detect operaction detection item check. id:{0},detecttypename:{1}.", detectionItemInfo.Id, detectionItemInfo.DetectTypeName);
                if (detector != null)
                {
                    LogHelper.Info(true, "the detect operaction detection item check. detecttypename:{0}.", detectionItemInfo.DetectTypeName);
                    LogHelper.Debug("the detect operaction detection item check. detecttypename:{0}.", detectionItemInfo.DetectTypeName);
                    DetectionResult detectionResult = detector.Check(detectionContext);
                    endTime = DateTime.Now;
                    if (detectionResult != null)
                    {
                        itemResult = new ItemDetectionResult()
                        {
                            Id = detectionItemInfo.Id,
                            IsDetail = true,
                            IsSuccessed = detectionResult.IsSuccessed,
                            RepairStatus = detectionResult.RepairStatus,
                            Status = detectionResult.Status,
                            Message = detectionResult.Message
                        };
                    }
                    else
                    {
                        itemResult = new ItemDetectionResult()
                        {
                            Id = detectionItemInfo.Id,
                            IsDetail = true,
                            IsSuccessed = false,
                            RepairStatus = 0,
                            Status = -1,
                            Code = RepairStateCode.DetectionUncertain,
                            Message = "the detection result is null."
                        };
                    }
                }
                else
                {
                    itemResult = new ItemDetectionResult()
                    {
                        Id = detectionItemInfo.Id,
                        IsDetail = true,
                        IsSuccessed = false,
                        RepairStatus = 0,
                        Status = -1,
                        Code = RepairStateCode.DetectionUncertain,
                        Message = "the detection object not exist."
                    };
                    LogHelper.Info(true, "the detect operaction detection item  check instance is not exists. detecttypename:{0}.", detectionItemInfo.DetectTypeName);
                    LogHelper.Debug("the detect operaction detection item  check instance is not exists. detecttypename:{0}.", detectionItemInfo.DetectTypeName);
                }
            }
            catch (System.Exception erro)
            {
                // This entry has code DetectionException and no Message; the error text goes only
                // to the log.
                itemResult = new ItemDetectionResult()
                {
                    Id = detectionItemInfo.Id,
                    IsDetail = true,
                    IsSuccessed = false,
                    RepairStatus = 0,
                    Status = -1,
                    Code = RepairStateCode.DetectionException
                };
                LogHelper.Info("the detection item check is error.msg:{0}", erro.Message);
                LogHelper.Info(true, "the detection item check is error.msg:{0},stack:{1}", erro.Message, erro.ToString());
            }
            itemResult.BeginTime = beginTime;
            itemResult.EndTime = endTime;
            return itemResult;
        }
    }
}
