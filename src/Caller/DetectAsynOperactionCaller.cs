/*
 * Runs a batch of detection items concurrently and gathers one result for each requested item id.
 * ExecuteItems resolves the ids to item info and hands them to DoDetectionItemsCheck.
 * FillItemResult then puts the results in request order and adds an overtime-coded failure for any
 * id that has no result. DoDetectionItemsCheck queues one pool thread per item under a shared
 * package id; each thread calls DoItemCheck and pushes its result into a concurrent queue that the
 * error callbacks also use. It then polls once a second until the pool reports no thread left for
 * the package or an hour passes. The stop flag is checked before each item is queued and on every
 * poll, where it stops all tracked threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Guard;
using Kingdee.BOS.App.Guard.DetectionProvider;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.Entity.KDThreadEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Caller
{

    /// <summary>
    /// 异步检测调用者
    /// </summary>
    public class DetectAsynOperactionCaller : AbstractDetectOperactionCaller, IOperactionCaller, IOperactionCallValidtor, ICallerProgress
    {
        /// <summary>
        /// Runs the requested items and returns a successful call wrapper unless the call was
        /// stopped; per-item outcomes are carried in the DetectionCallResult placed in Result.
        /// </summary>
        public override ResultInfo<object> ExecuteItems(Context ctx, CallInstruction callInstruction, List<string> itemIds)
        {
            // The wrapper starts out successful, and only the stop flag at the end can make it
            // false; detection failures are reported inside the DetectionCallResult instead.
            var result = new ResultInfo<object>() { IsSuccessed = true };

            LogHelper.Debug("the detect operaction call begin.");
            // With no ids, this returns an empty successful detection result without starting the
            // timer or looking up any items.
            if (ListUtils.IsEmpty(itemIds))
            {
                result.Result = new DetectionCallResult() { IsSuccessed = true, ItemResults = new List<ItemDetectionResult>() };
                return result;
            }

            var totalStopwatch = new Stopwatch();
            totalStopwatch.Start();
            DetectionCallResult detectionResult = null;
            // This lookup sits outside the try block, so an exception while resolving ids reaches
            // the caller instead of being logged.
            var detectionItemInfos = new DetectionItemInfoService().GetDetectionItemInfos(itemIds);
            try
            {
                detectionResult = DoDetectionItemsCheck(ctx, detectionItemInfos);
            }
            catch (Exception ex)
            {
                LogHelper.Info("the detection items check run is error.msg:{0}", ex.Message);
                LogHelper.Info(true, "the detection items check run is error.msg:{0},stack:{1}", ex.Message, ex.ToString());
            }

            // An exception from the batch is logged and swallowed, leaving detectionResult null; a
            // failed, empty result replaces it so FillItemResult can still produce an entry for
            // every requested id.
            if (detectionResult == null)
            {
                detectionResult = new DetectionCallResult() { IsSuccessed = false, ItemResults = new List<ItemDetectionResult>() };
            }
            // This reorders the results to match the request. For example, ids [a, b, c] with
            // results only for c and a give [a, b as overtime failure, c].
            detectionResult = FillItemResult(detectionResult, itemIds);
            detectionResult.ElapsedMS = totalStopwatch.ElapsedMilliseconds;
            // A stopped call is reported as unsuccessful, but the results collected so far are
            // still returned.
            result.IsSuccessed = !IsStoping;
            result.Result = detectionResult;
            totalStopwatch.Stop();
            return result;
        }

        /// <summary>
        /// Builds a new ItemResults list that matches itemIds one for one and in the same order,
        /// using the first existing result with an equal Id. A failed DetectionOvertime entry is
        /// created where no result exists. Results whose Id was not requested are dropped, and a
        /// repeated id repeats the same result object. IsPartSuccessed is set false when any entry
        /// failed but is never set true here. An empty itemIds returns the input unchanged, even
        /// when it is null.
        /// </summary>
        protected DetectionCallResult FillItemResult(DetectionCallResult detectionCallResult, List<string> itemIds)
        {
            if (ListUtils.IsEmpty(itemIds))
            {
                return detectionCallResult;
            }
            if (detectionCallResult == null)
            {
                detectionCallResult = new DetectionCallResult();
                detectionCallResult.ItemResults = new List<ItemDetectionResult>();
            }
            var itemResults = detectionCallResult.ItemResults;
            if (itemResults == null)
            {
                itemResults = new List<ItemDetectionResult>();
                detectionCallResult.ItemResults = itemResults;
            }
            var reItemResults = new List<ItemDetectionResult>();
            foreach (var itemId in itemIds)
            {
                var itemResult = itemResults.FirstOrDefault(c => c.Id == itemId);
                if (itemResult == null)
                {
                    // A missing result is recorded as a detection timeout with Status -1 and no
                    // message.
                    itemResult = new ItemDetectionResult()
                    {
                        Id = itemId,
                        IsDetail = true,
                        IsSuccessed = false,
                        RepairStatus = 0,
                        Status = -1,
                        Code = RepairStateCode.DetectionOvertime,
                    };
                }
                reItemResults.Add(itemResult);
                if (!itemResult.IsSuccessed)
                {
                    detectionCallResult.IsPartSuccessed = false;
                }
            }
            detectionCallResult.ItemResults = reItemResults;
            return detectionCallResult;
        }

        /// <summary>
        /// 执行检测项检测
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="detectionItemInfos"></param>
        /// <returns></returns>
        public DetectionCallResult DoDetectionItemsCheck(Context ctx, List<DetectionItemInfo> detectionItemInfos)
        {
            // The package id groups this batch's threads, so the wait loop can ask the pool
            // whether any of them is still present.
            var packageId = Guid.NewGuid().ToString();
            //整体检测约定为1小时
            int TimeOut = 3600 * 1000;
            var threadIds = new List<string>();

            // This wrapper is used only by progressBar.SetResult, which lets progress listeners
            // see the shared detectionResult.
            var result = new ResultInfo<object>() { IsSuccessed = true };

            // All worker threads and error callbacks share this queue; ConcurrentQueue allows
            // concurrent Enqueue calls alongside the ToList snapshots.
            var itemResults = new ConcurrentQueue<ItemDetectionResult>();
            var detectionResult = new DetectionCallResult();
            detectionResult.ItemResults = new List<ItemDetectionResult>();
            result.Result = detectionResult;

            var progressBar = new ProgressBar();
            // Returns before the provider is created or anything is queued; the empty progress bar
            // is discarded.
            if (ListUtils.IsEmpty(detectionItemInfos))
            {
                return detectionResult;
            }

            LogHelper.Debug("the detect operaction detection count:{0}.", detectionItemInfos.Count);
            progressBar.SetMaxValue(detectionItemInfos.Count);

            //create a Factory to get instance
            var detectionItemTypeProvider = DetectionItemProviderFactory.CreateTypeProvider();
            var detectionContext = new DetectionContext() { DataCenterContext = ctx };

            //单个检测项目超时时间
            int singleDetectionTimeOut = detectionContext.GetSingleDetectionTimeOut(ctx);
            foreach (var detectionItemInfo in detectionItemInfos)
            {
                // When stopping before an item is queued, that item and all later ones get no
                // result here; FillItemResult later fills them in as overtime.
                if (IsStoping)
                {
                    LogHelper.Info("base.IsStoping true");
                    break;
                }

                var threadId = string.Empty;
                try
                {
                    //inti kdthread
                    var queueThreadInitArgs = new KDInitThreadArgs()
                    {
                        TimeOut = singleDetectionTimeOut,
                        PackageId = packageId,
                        ErrorCallBack = (KDThreadCallBackArgs threadCallBackItem) =>
                        {
                            // The callback captures the foreach variable, and since C# 5 each
                            // iteration gets its own copy, so every callback reports its own
                            // item's Id.
                            var itemResult = new ItemDetectionResult()
                            {
                                Id = detectionItemInfo.Id,
                                IsDetail = true,
                                IsSuccessed = false,
                                RepairStatus = 0,
                                Status = -1,
                                Code = RepairStateCode.DetectionOvertime,
                                Message = threadCallBackItem.Message
                            };
                            itemResults.Enqueue(itemResult);
                            // Each report replaces ItemResults with a fresh snapshot of the queue,
                            // so readers get a whole list instead of one that is being changed.
                            detectionResult.ItemResults = itemResults.ToList();
                            progressBar.SetResult(result);
                            if (ProgressHandler != null)
                            {
                                ProgressHandler.SetProgressStatus(progressBar);
                            }
                            // Increase comes after the progress handler is notified, so the status
                            // sent reflects the count from before this item.
                            progressBar.Increase();

                        },
                        ThreadAction = () =>
                        {
                            LogHelper.Info("ThreadAction start sucessful;");

                            var sw = new Stopwatch();
                            sw.Start();
                            var beginTime = DateTime.Now;
                            var itemResult = DoItemCheck(detectionContext, detectionItemInfo, detectionItemTypeProvider);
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
                            // These timings cover only the DoItemCheck call, measured on the
                            // worker thread.
                            itemResult.ElapsedMS = sw.ElapsedMilliseconds;
                            itemResult.BeginTime = beginTime;
                            itemResult.EndTime = DateTime.Now;
                            sw.Stop();

                            itemResults.Enqueue(itemResult);
                            detectionResult.ItemResults = itemResults.ToList();
                            progressBar.SetResult(result);
                            if (ProgressHandler != null)
                            {
                                ProgressHandler.SetProgressStatus(progressBar);
                            }
                            progressBar.Increase();
                            //最初的逻辑是通过进度条是否完成来驱动当前函数的返回
                            //但是后来发现存在某些问题，所以现在又采用了while循环等待所有检测线程返回
                            //一旦所有检测线程返回后，则会立即跳出等待状态。
                            LogHelper.Info("ThreadAction end;");
                        }
                    };

                    //取得检测线程ID
                    threadId = KDGuardThreadCenter.KDGuardThreadPool.QueueThread(queueThreadInitArgs);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex, "DetectAsynOperactionCaller->DoDetectionItemsCheck->KDGuardThreadPool.QueueThread异常.");
                }
                // Only threads that were queued successfully are tracked for cancellation. An item
                // whose queuing threw is logged, gets no result here and is later marked overtime
                // by FillItemResult.
                if (!string.IsNullOrWhiteSpace(threadId))
                {
                    threadIds.Add(threadId);
                }
            }
            //进度条未完成
            bool waiting = true;
            //检测开始时间
            DateTime DetectionBeginDT = DateTime.Now;
            // Each pass sleeps one second before checking. The loop ends when the one-hour cap
            // (3600 × 1000 = 3,600,000 ms) is reached or when the pool returns no thread for the
            // package. For example, three items that finish within 5 s end the wait on the poll at
            // about 6 s.
            while (waiting)
            {
                try
                {
                    System.Threading.Thread.Sleep(1000);
                    //检测超时
                    if ((DateTime.Now - DetectionBeginDT).TotalMilliseconds >= TimeOut)
                    {
                        waiting = false;
                    }

                    // A null lookup means none of this batch's threads remain in the pool.
                    var futures = KDGuardThreadCenter.KDGuardThreadPool.GetFirstThreadByPackageId(packageId);
                    if (futures == null)
                    {
                        waiting = false;
                    }

                    //处理禁用检测
                    if (IsStoping)
                    {
                        // While stopping, StopThread is sent to every tracked thread on each
                        // one-second pass until the pool reports none left, so it can also reach
                        // threads that have already ended.
                        int cnt = threadIds.Count;
                        for (int i = 0; i < cnt; i++)
                        {
                            string id = threadIds[i];
                            KDGuardThreadCenter.KDGuardThreadPool.StopThread(id, "检测已被取消。");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues, so a failing pool lookup is
                    // retried every second until the time cap ends the wait.
                    LogHelper.Error(ex, "DetectAsynOperactionCaller->DoDetectionItemsCheck异常.");
                }
            }

            if (ProgressHandler != null)
            {
                ProgressHandler.SetProgressStatus(progressBar);
            }

            // The threads' snapshots can land out of order, so the final list is taken from the
            // queue once every thread has ended.
            detectionResult.ItemResults = itemResults.ToList();
            // IsSuccessed here only means the batch ran to its end; per-item failures stay in the
            // item results and in the IsPartSuccessed flag set by FillItemResult.
            detectionResult.IsSuccessed = true;
            result.Result = detectionResult;
            progressBar.SetEnd();
            return detectionResult;
        }

        private void AfterItemCheck()
        {
        }

        /// <summary>
        /// Runs one item's detector and always returns a result. An empty type name, a missing
        /// detector or a null check result each become failures with Status -1. Any exception from
        /// the lookup or from Check becomes a DetectionException failure without a message. A
        /// completed check copies IsSuccessed, RepairStatus, Status and Message from the detector's
        /// result but sets no Code.
        /// </summary>
        private ItemDetectionResult DoItemCheck(DetectionContext detectionContext, DetectionItemInfo detectionItemInfo, IDetectionItemTypeProvider detectionItemTypeProvider)
        {
            //获取检测实例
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
                    Message = "the detection type name is empty."
                };
            }
            ItemDetectionResult itemResult = null;
            try
            {
                // GetDetector is called inside the try, so a detector type that fails to resolve
                // is caught and reported as a DetectionException.
                var detector = detectionItemTypeProvider.GetDetector(detectionItemInfo);
                LogHelper.Info(true, "the detect operaction detection item check. id:{0},detecttypename:{1}.", detectionItemInfo.Id, detectionItemInfo.DetectTypeName);
                if (detector != null)
                {
                    LogHelper.Info(true, "the detect operaction detection item check. detecttypename:{0}.", detectionItemInfo.DetectTypeName);
                    LogHelper.Debug("the detect operaction detection item check. detecttypename:{0}.", detectionItemInfo.DetectTypeName);
                    //执行检测
                    var detectionResult = detector.Check(detectionContext);
                    if (detectionResult != null)
                    {
                        itemResult = new ItemDetectionResult()
                        {
                            Id = detectionItemInfo.Id,
                            IsDetail = true,
                            IsSuccessed = detectionResult.IsSuccessed,
                            RepairStatus = detectionResult.RepairStatus,
                            Status = detectionResult.Status,
                            Message = detectionResult.Message,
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
            catch (Exception ex)
            {
                itemResult = new ItemDetectionResult()
                {
                    Id = detectionItemInfo.Id,
                    IsDetail = true,
                    IsSuccessed = false,
                    RepairStatus = 0,
                    Status = -1,
                    Code = RepairStateCode.DetectionException,
                };
                LogHelper.Info("the detection item check is error.msg:{0}", ex.Message);
                LogHelper.Info(true, "the detection item check is error.msg:{0},stack:{1}", ex.Message, ex.ToString());
            }

            return itemResult;
        }

        private DetectionCallResult CallTestItemDetection()
        {
            var factory = DetectionItemProviderFactory.CreateTypeProvider();
            var detectionItem = factory.GetDetectionItem(new DetectionItemInfo() { Id = "test", DetectTypeName = "Kingdee.BOS.Guard.Detection.TestDetectionItem,Kingdee.BOS.Guard.Detection" });
            if (detectionItem != null)
            {
                var detectionResult = detectionItem.Check(new DetectionContext() { DataCenterContext = new Kingdee.BOS.Context() });
                var callResult = new DetectionCallResult();
                callResult.ItemResults = new List<ItemDetectionResult>();
                callResult.ItemResults.Add(new ItemDetectionResult()
                {
                    IsDetail = true,
                    IsSuccessed = detectionResult.IsSuccessed,
                    RepairStatus = detectionResult.RepairStatus,
                    Status = detectionResult.Status,
                });
                return callResult;
            }
            return null;
        }

        public DetectionCallResult DoDetectionItemCheck(Context ctx, List<DetectionItemInfo> detectionItemInfos)
        {
            DetectionCallResult callResult = null;

            return callResult;
        }
    }
}
