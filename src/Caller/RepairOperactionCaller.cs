/*
 * Repairs a batch of detection items, looked up by id, and returns one result per requested id.
 * ExecuteItems loads the item infos and passes them to DoDetectionItemsRepair. That method runs
 * DoItemRepair on each item in turn and reports progress through ProgressHandler after each one.
 * FillItemResult then rebuilds the result list in the order of the requested ids, filling in any
 * missing ids. The inherited IsStoping flag is read inside the loop and again at the end, so a
 * stop request ends the batch early and marks the whole call as unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Kingdee.BOS.App.Guard.DetectionProvider;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Caller
{
    /// <summary>
    /// 修复操作
    /// </summary>
    public class RepairOperactionCaller : AbstractDetectOperactionCaller, IOperactionCaller,
        IOperactionCallValidtor, ICallerProgress
    {
        /// <summary>
        /// Runs the repairs for the given ids and returns a result marked successful unless the
        /// call was stopped; per-item failures show up in ItemResults, and an exception from the
        /// batch is logged and swallowed, not rethrown.
        /// </summary>
        public override ResultInfo<object> ExecuteItems(Kingdee.BOS.Context ctx, CallInstruction callInstruction, List<string> itemIds)
        {
            ResultInfo<object> resultInfo = new ResultInfo<object>() { IsSuccessed = true };

            LogHelper.Debug("the repair operaction call begin.");
            // A null or empty id list returns at once with an empty list, before any lookup or
            // timing starts.
            if (ListUtils.IsEmpty(itemIds))
            {
                resultInfo.Result = new DetectionCallResult() { IsSuccessed = true, ItemResults = new List<ItemDetectionResult>() };
                return resultInfo;
            }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            RepairCallResult ruleCheckItemDetectionResult = null;

            // The lookup sits outside the try block, so an exception here leaves ExecuteItems,
            // while one from the repair batch is only logged.
            var detectionItemInfos = new DetectionItemInfoService().GetDetectionItemInfos(itemIds);
            try
            {
                ruleCheckItemDetectionResult = DoDetectionItemsRepair(ctx, detectionItemInfos);

            }
            catch (Exception ex)
            {
                LogHelper.Info("the detection items repair run is error.msg:{0}", ex.Message);
                LogHelper.Info(true, "the detection items repair run is error.msg:{0},stack:{1}", ex.Message, ex.ToString());
            }

            // The result is null only when the batch threw; an empty result lets FillItemResult
            // turn every requested id into a failed placeholder.
            if (ruleCheckItemDetectionResult == null)
            {
                ruleCheckItemDetectionResult = new RepairCallResult();
                ruleCheckItemDetectionResult.ItemResults = new List<ItemRepairResult>();
            }
            // Example: ids [a, b, c], stop requested after a is repaired. The batch returns only
            // a, and FillItemResult adds failed entries for b and c and clears IsPartSuccessed.
            ruleCheckItemDetectionResult = FillItemResult(ruleCheckItemDetectionResult, itemIds);

            // Read before Stop, so the time covers the lookup, the batch and the fill step.
            ruleCheckItemDetectionResult.ElapsedMS = sw.ElapsedMilliseconds;
            // Failed items do not change this flag; only a stop request does, even if every item
            // was repaired before the stop.
            resultInfo.IsSuccessed = !IsStoping;
            resultInfo.Result = ruleCheckItemDetectionResult;
            sw.Stop();
            sw = null;
            return resultInfo;

        }

        /// <summary>
        /// Returns a result whose ItemResults holds exactly one entry per requested id, in request
        /// order. Entries whose Id was not requested are dropped. A repeated id gets the same
        /// result object twice, because FirstOrDefault returns the first match.
        /// </summary>
        protected RepairCallResult FillItemResult(RepairCallResult detectionCallResult, List<string> itemIds)
        {
            if (ListUtils.IsEmpty(itemIds))
            {
                return detectionCallResult;
            }
            if (detectionCallResult == null)
            {
                detectionCallResult = new RepairCallResult();
                detectionCallResult.ItemResults = new List<ItemRepairResult>();
            }

            List<ItemRepairResult> resultList = detectionCallResult.ItemResults;
            if (resultList == null)
            {
                resultList = new List<ItemRepairResult>();
                detectionCallResult.ItemResults = resultList;
            }

            List<ItemRepairResult> itemResults = new List<ItemRepairResult>();

            foreach (var itemId in itemIds)
            {
                // A linear search per id, so the cost grows with ids times results.
                var itemResult = resultList.FirstOrDefault(c => c.Id == itemId);
                if (itemResult == null)
                {
                    itemResult = new ItemRepairResult();
                    itemResult.Id = itemId;
                    itemResult.IsSuccessed = false;
                    itemResult.Status = -1;
                    itemResult.Code = RepairStateCode.DetectionOvertime;
                    // Same status, code and message that DoItemRepair gives an item with no repair
                    // type name.
                    itemResult.Message = "the detection type name is empty.";
                }
                // IsPartSuccessed is only ever cleared here, never set to true, so an earlier
                // false survives.
                if (!itemResult.IsSuccessed)
                {
                    detectionCallResult.IsPartSuccessed = false;
                }
                itemResults.Add(itemResult);
            }

            detectionCallResult.ItemResults = itemResults;
            return detectionCallResult;
        }

        /// <summary>
        /// 执行检测项集合
        /// </summary>
        /// <returns></returns>
        public RepairCallResult DoDetectionItemsRepair(Kingdee.BOS.Context ctx, List<DetectionItemInfo> detectionItemInfos)
        {
            // The wrapper holds the same RepairCallResult and list that are being filled, so each
            // SetResult call hands the progress bar the partial list as it grows.
            ResultInfo<object> resultInfo = new ResultInfo<object>() { IsSuccessed = true };
            List<ItemRepairResult> itemResultList = new List<ItemRepairResult>();
            RepairCallResult repairCallResult = new RepairCallResult();
            repairCallResult.ItemResults = itemResultList;
            resultInfo.Result = repairCallResult;

            if (ListUtils.IsEmpty(detectionItemInfos))
            {
                // Returns without setting IsSuccessed to true, unlike the path after the loop.
                return repairCallResult;
            }
            var progressBar = new ProgressBar();
            // One progress step per item; Increase is called once per item that is processed.
            progressBar.SetMaxValue(detectionItemInfos.Count);

            // One type provider and one DetectionContext are shared by every item, and the context
            // carries only the data center context.
            IDetectionItemTypeProvider detectionItemTypeProvider = DetectionItemProviderFactory.CreateTypeProvider();
            DetectionContext detectionContext = new DetectionContext();
            detectionContext.DataCenterContext = ctx;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            foreach (var detectionItemInfo in detectionItemInfos)
            {
                // Checked before each item, so the item already running finishes. Later items get
                // no entry here and are filled in by FillItemResult.
                if (this.IsStoping)
                {
                    break;
                }
                // Restart zeroes the watch for each item, so ElapsedMS is that item's time alone.
                sw.Restart();
                var itemResult = DoItemRepair(detectionContext, detectionItemInfo, detectionItemTypeProvider);
                if (itemResult == null)
                {
                    itemResult = new ItemRepairResult();
                    itemResult.Id = detectionItemInfo.Id;
                    itemResult.IsSuccessed = false;
                    itemResult.Status = -1;
                    itemResult.Code = RepairStateCode.DetectionOvertime;
                    itemResult.Message = "the detection repair is error.";
                }
                itemResult.ElapsedMS = sw.ElapsedMilliseconds;
                itemResultList.Add(itemResult);

                if (!itemResult.IsSuccessed)
                {
                    repairCallResult.IsPartSuccessed = false;
                }

                // The handler is called before Increase, so it sees the bar before it counts the
                // current item.
                progressBar.SetResult(resultInfo);
                if (ProgressHandler != null)
                {
                    ProgressHandler.SetProgressStatus(progressBar);
                }

                progressBar.Increase();
            }

            // Set whenever the loop ends, whether by a stop or with failed items; failures show
            // only through IsPartSuccessed and each item's own result.
            repairCallResult.IsSuccessed = true;
            resultInfo.Result = repairCallResult;
            progressBar.SetEnd();
            sw.Stop();
            sw = null;

            return repairCallResult;
        }
        /// <summary>
        /// Builds one ItemRepairResult for the item. Missing names, missing repairers, null repair
        /// results and exceptions each become a failed result rather than an error for the caller.
        /// </summary>
        private ItemRepairResult DoItemRepair(DetectionContext detectionContext, DetectionItemInfo detectionItemInfo,
            IDetectionItemTypeProvider detectionItemTypeProvider)
        {
            // An empty repair type name fails the item without asking the provider for a repairer.
            if (StringUtils.IsEmpty(detectionItemInfo.RepairTypeName))
            {
                ItemRepairResult failedResult = new ItemRepairResult();
                failedResult.Id = detectionItemInfo.Id;
                failedResult.IsSuccessed = false;
                failedResult.Status = -1;
                failedResult.Code = RepairStateCode.DetectionOvertime;
                failedResult.Message = "the detection type name is empty.";
                return failedResult;
            }
            ItemRepairResult itemResult = null;
            try
            {
                // The provider picks the repairer from the whole item info; the repairer itself
                // gets only the shared context.
                IRepairer repairer = detectionItemTypeProvider.GetRepairer(detectionItemInfo);
                LogHelper.Info(true, "the detect operaction detection item repair. id:{0},repairtypename:{1}.", detectionItemInfo.Id, detectionItemInfo.RepairTypeName);
                if (repairer != null)
                {
                    LogHelper.Info(true, "the detect operaction detection item repair. repairtypename:{0}.", detectionItemInfo.RepairTypeName);
                    LogHelper.Debug("the detect operaction detection item repair. repairtypename:{0}.", detectionItemInfo.RepairTypeName);

                    RepairedResult detectionResult = repairer.Repair(detectionContext);
                    if (detectionResult != null)
                    {
                        itemResult = new ItemRepairResult();
                        itemResult.Id = detectionItemInfo.Id;
                        // Only IsSuccessed, Status and Message are copied from the repairer's
                        // result; Code keeps its default here.
                        itemResult.IsSuccessed = detectionResult.IsSuccessed;
                        itemResult.Status = detectionResult.Status;
                        itemResult.Message = detectionResult.Message;
                    }
                    else
                    {
                        itemResult = new ItemRepairResult();
                        itemResult.Id = detectionItemInfo.Id;
                        itemResult.IsSuccessed = false;
                        itemResult.Status = -1;
                        itemResult.Code = RepairStateCode.DetectionUncertain;
                        itemResult.Message = "the detection repair result is null.";
                    }
                }
                else
                {
                    itemResult = new ItemRepairResult();
                    itemResult.Id = detectionItemInfo.Id;
                    itemResult.IsSuccessed = false;
                    itemResult.Status = -1;
                    itemResult.Code = RepairStateCode.DetectionUncertain;
                    itemResult.Message = "the detection object not exist.";


                    LogHelper.Info(true, "the detect operaction detection item repair instance is not exists. repairtypename:{0}.", detectionItemInfo.DetectTypeName);
                    LogHelper.Debug("the detect operaction detection item repair instance is not exists. repairtypename:{0}.", detectionItemInfo.DetectTypeName);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and turned into a failed result with no Message, so one
                // failing item does not stop the rest of the batch.
                itemResult = new ItemRepairResult();
                itemResult.Id = detectionItemInfo.Id;
                itemResult.IsSuccessed = false;
                itemResult.Status = -1;
                itemResult.Code = RepairStateCode.DetectionException;
                LogHelper.Info("the detection item repair is error.msg:{0}", ex.Message);
                LogHelper.Info(true, "the detection item repair is error.msg:{0},stack:{1}", ex.Message, ex.ToString());
            }
            return itemResult;
        }


        /// <summary>
        /// Resolves a fixed test detection item by its assembly-qualified type name and runs its
        /// Check against a new, empty Context. The outcome is wrapped in a single detail
        /// ItemDetectionResult. Returns null when the provider resolves no item.
        /// </summary>
        private DetectionCallResult CallTestItemDetection()
        {
            IDetectionItemTypeProvider detectionItemTypeProvider = DetectionItemProviderFactory.CreateTypeProvider();
            IDetectionItem detectionItem = detectionItemTypeProvider.GetDetectionItem(new DetectionItemInfo()
            { Id = "test", DetectTypeName = "Kingdee.BOS.Guard.Detection.TestDetectionItem,Kingdee.BOS.Guard.Detection" });
            if (detectionItem != null)
            {
                // The cast throws InvalidCastException if the resolved item does not implement
                // IDetector.
                DetectionResult detectionResult = ((IDetector)detectionItem).Check(new DetectionContext()
                {
                    DataCenterContext = new Kingdee.BOS.Context()
                });
                DetectionCallResult result = new DetectionCallResult();
                result.ItemResults = new List<ItemDetectionResult>();
                result.ItemResults.Add(new ItemDetectionResult()
                {
                    IsDetail = true,
                    IsSuccessed = detectionResult.IsSuccessed,
                    RepairStatus = detectionResult.RepairStatus,
                    Status = detectionResult.Status
                });
                return result;
            }
            return null;
        }


    }
}
