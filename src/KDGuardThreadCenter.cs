/*
 * Runs guard work items such as detections and repairs, each on its own dedicated thread, and
 * starts new work only while fewer than the configured number are running; the rest are queued.
 * QueueThread wraps each item in a thread whose action ends by calling FinishedThread. That
 * removal, like StopThread, calls InvokeCahceThread, which moves queued work into the freed slots.
 * A monitor thread, created on demand under _managePoolLock, polls every two seconds. It stops
 * work that runs past its timeout, clears entries whose thread has ended, and exits once nothing
 * is running. All callers share the two containers through the static KDGuardThreadPool instance.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.Entity.Enums;
using Kingdee.BOS.Guard.Entity.KDThreadEntity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Kingdee.BOS.App.Guard
{
    /// <summary>
    /// 描述：健康助手线程中心
    ///       执行中的线程与等待中的线程分别存放在两个线程容器中
    ///       线程池上限大小使用配置参数 _guradThreadPoolSize 设置，默认10
    ///       线程执行超时时间使用配置参数 _guradThreadTimeOut 设置，默认60秒
    ///       线程池工作：所有需要执行的操作（做修复 做检测）都以线程方式被执行
    ///                   线程池未满时直接执行，否则进入等待容器，执行完成后的线程被移除线程池并触发等待线程执行
    /// </summary>
    public class KDGuardThreadCenter
    {
        /****************************** 静态实例 ************************/
        public static KDGuardThreadCenter KDGuardThreadPool { get; private set; }

        /// <summary>
        /// A static constructor runs once, before the type is first used, so KDGuardThreadPool
        /// already exists when any caller reaches it.
        /// </summary>
        static KDGuardThreadCenter()
        {
            //创建静态实例便于调用
            KDGuardThreadPool = new KDGuardThreadCenter();
        }

        /********************************** 构造函数 *********************/
        private int _maxSize = 10;
        /// <summary>
        /// Default timeout in seconds for work that sets no TimeOut of its own; _maxSize is the
        /// limit on running threads.
        /// </summary>
        private int _maxTime = 60;
        public KDGuardThreadCenter()
        {
            try
            {
                // Both containers are keyed by the GUID strings from QueueThreadCore and compare
                // ids without regard to case.
                this._threadContainer = new ConcurrentDictionary<string, KDThreadStateArgs>(StringComparer.InvariantCultureIgnoreCase);
                this._waitingThreadContainer = new ConcurrentDictionary<string, KDThreadStateArgs>(StringComparer.InvariantCultureIgnoreCase);
                if (KDConfiguration.Current != null)
                {
                    string timeout = KDConfiguration.Current.GetAppSettingItemValue("_guradThreadTimeOut");
                    if (!string.IsNullOrWhiteSpace(timeout))
                    {
                        // TryParse sets the field to 0 when the text is not a number, so a setting
                        // of "abc" gives 0, which is reset to 60 below.
                        Int32.TryParse(timeout, out _maxTime);
                    }

                    string poolSize = KDConfiguration.Current.GetAppSettingItemValue("_guradThreadPoolSize");
                    if (!string.IsNullOrWhiteSpace(poolSize))
                    {
                        Int32.TryParse(poolSize, out _maxSize);
                    }
                    // Zero or negative values, including parse failures, fall back to 10 threads
                    // and 60 seconds. These resets run only when KDConfiguration.Current exists;
                    // otherwise the field initializers stay in effect.
                    _maxSize = _maxSize <= 0 ? 10 : _maxSize;
                    _maxTime = _maxTime <= 0 ? 60 : _maxTime;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->KDGuardThreadCenter异常.");
            }
        }


        /// <summary>
        /// Running work by id; its Count is what decides whether new work may start.
        /// </summary>
        private ConcurrentDictionary<string, KDThreadStateArgs> _threadContainer;

        /// <summary>
        /// Queued work waiting for a free slot, by id.
        /// </summary>
        private ConcurrentDictionary<string, KDThreadStateArgs> _waitingThreadContainer;

        /// <summary>
        /// The monitor thread; null or Stopped means a new one must be started.
        /// </summary>
        private Thread _managePoolThread;

        /// <summary>
        /// Serializes creating and clearing _managePoolThread, so a starting item and an exiting
        /// monitor cannot both act on it at once.
        /// </summary>
        private readonly object _managePoolLock = new object();

        /// <summary>
        /// Returns the new work id, or an empty string when para is null or setup fails.
        /// </summary>
        public string QueueThread(KDInitThreadArgs para)
        {
            return QueueThreadCore(para);
        }

        public void StopThread(string threadId, string stopDesc)
        {
            try
            {
                KDThreadStateArgs threadStateArgs;
                // Only running work can be stopped; an id that is still in the waiting container
                // is left alone.
                _threadContainer.TryGetValue(threadId, out threadStateArgs);
                if (threadStateArgs != null)
                {
                    Thread thread = threadStateArgs.Thread;
#pragma warning disable SYSLIB0006 // 类型或成员已过时
                    // Abort raises ThreadAbortException inside the work, so the normal completion
                    // path in the thread action does not run; removal and the error callback
                    // happen here instead, also where the runtime cannot abort a thread.
                    try
                    {
                        thread.Abort();
                    }
                    catch (PlatformNotSupportedException ex)
                    {
                        LogHelper.Error(ex, "KDGuardThreadCenter->StopThread Abort异常.");
                    }
#pragma warning restore SYSLIB0006 // 类型或成员已过时
                    if (threadStateArgs.ErrorCallBack != null)
                    {
                        threadStateArgs.ErrorCallBack(new KDThreadCallBackArgs()
                        {
                            Id = threadId,
                            PackageId = threadStateArgs.PackageId,
                            Message = stopDesc,
                            IsSuccessed = false
                        });
                    }
                    KDThreadStateArgs oldRemove;
                    _threadContainer.TryRemove(threadId, out oldRemove);
                    //触发线程插队 
                    InvokeCahceThread();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->StopThread异常.");
            }
        }

        /// <summary>
        /// Called from the thread action when work ends, and by the monitor for threads that have
        /// already ended. A second call for the same id finds nothing and does nothing.
        /// </summary>
        public void FinishedThread(string threadId)
        {
            try
            {
                if (string.IsNullOrEmpty(threadId))
                {
                    return;
                }
                if (_threadContainer.ContainsKey(threadId))
                {
                    KDThreadStateArgs removeArgs;
                    _threadContainer.TryRemove(threadId, out removeArgs);
                    //触发线程插队
                    InvokeCahceThread();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->FinishedThread异常.");
            }
        }

        /// <summary>
        /// Searches queued work before running work and returns the parameters of the first match.
        /// Dictionary enumeration order is unspecified, so "first" means any entry with that
        /// package id.
        /// </summary>
        public KDInitThreadArgs GetFirstThreadByPackageId(string packageId)
        {
            KDInitThreadArgs result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(packageId))
                {
                    // Takes a snapshot of the values so that concurrent adds and removals do not
                    // disturb the loop.
                    List<KDThreadStateArgs> waitList = _waitingThreadContainer.Values.ToList();
                    int count = waitList.Count;
                    for (int index = 0; index < count; index++)
                    {
                        KDThreadStateArgs kDThreadStateArgs = waitList[index];
                        if (kDThreadStateArgs != null && kDThreadStateArgs.PackageId == packageId)
                        {
                            result = kDThreadStateArgs.KDThreadParaItem;
                            return result;
                        }
                    }

                    List<KDThreadStateArgs> execList = _threadContainer.Values.ToList();
                    count = execList.Count;
                    for (int index = 0; index < count; index++)
                    {
                        KDThreadStateArgs kDThreadStateArgs = execList[index];
                        if (kDThreadStateArgs != null && kDThreadStateArgs.PackageId == packageId)
                        {
                            result = kDThreadStateArgs.KDThreadParaItem;
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->GetFirstThreadByPackageId异常.");
            }
            return result;
        }

        /// <summary>
        /// Looks in the waiting container first, then in the running one; returns null for a blank
        /// or unknown id.
        /// </summary>
        public KDThreadStateArgs GetThreadById(string threadId)
        {
            KDThreadStateArgs result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(threadId))
                {
                    bool isExist = _waitingThreadContainer.TryGetValue(threadId, out result);
                    if (!isExist)
                    {
                        _threadContainer.TryGetValue(threadId, out result);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->GetThreadById异常.");
            }
            return result;
        }

        private string QueueThreadCore(KDInitThreadArgs para)
        {

            if (para == null)
            {
                return string.Empty;
            }

            // The id is created before the work is placed, so the caller can track it whether it
            // starts now or waits.
            string guitId = Guid.NewGuid().ToString();
            try
            {
                var threadStateArgs = InitThreadCore(para, guitId);

                // Starts the work now if fewer than _maxSize items are running; otherwise it
                // queues the work.
                if (CheckThreadPoolIsRegular())
                {
                    StartThreadCore(threadStateArgs);
                }
                else
                {
                    if (!_waitingThreadContainer.ContainsKey(guitId))
                    {
                        _waitingThreadContainer.TryAdd(guitId, threadStateArgs);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure yields an empty id, the same result as a null para.
                guitId = string.Empty;
                LogHelper.Error(ex, "KDGuardThreadCenter->QueueThreadCore异常.");
            }
            return guitId;
        }


        private KDThreadStateArgs InitThreadCore(KDInitThreadArgs para, string threadId)
        {
            KDThreadStateArgs threadStateArgs = null;
            try
            {
                if (para == null)
                {
                    return threadStateArgs;
                }
                // The action removes its own entry on completion, which starts queued work; an
                // exception in ThreadAction is logged and the entry is removed all the same.
                Action threadAction = () =>
                {
                    if (para != null)
                    {
                        if (para.ThreadAction != null)
                        {
                            try
                            {
                                para.ThreadAction();
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Error(ex, "KDGuardThreadCenter->ThreadAction异常.");
                            }
                        }
                        if (!string.IsNullOrEmpty(threadId))
                        {
                            FinishedThread(threadId);
                        }
                    }
                };

                // The thread is only created here; StartThreadCore is what starts it.
                ThreadStart ts = new ThreadStart(threadAction);
                Thread t = new Thread(ts);
                // TimeOut is in seconds; zero or less means the monitor applies the pool default
                // _maxTime.
                threadStateArgs = new KDThreadStateArgs
                {
                    Id = threadId,
                    Thread = t,
                    PackageId = para.PackageId,
                    ErrorCallBack = para.ErrorCallBack,
                    TimeOut = para.TimeOut,
                    KDThreadParaItem = para
                };
            }
            catch (System.Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->InitThreadCore异常.");
            }
            return threadStateArgs;
        }

        private KDThreadStateArgs StartThreadCore(KDThreadStateArgs threadStateArgs)
        {
            if (threadStateArgs == null)
            {
                return threadStateArgs;
            }
            try
            {
                Thread runStateThread = threadStateArgs.Thread;
                if (runStateThread != null)
                {
                    // The monitor measures the timeout from StartTime, so it is set when the work
                    // starts, not when it was queued.
                    threadStateArgs.StartTime = DateTime.Now;
                    // Added before the start, so a monitor that is about to exit sees it.
                    _threadContainer.TryAdd(threadStateArgs.Id, threadStateArgs);
                    runStateThread.Start();
                    lock (_managePoolLock)
                    {
                        // Starts a monitor only when none is alive; the same lock is taken when
                        // the monitor clears this field as it exits.
                        if (_managePoolThread == null || _managePoolThread.ThreadState == ThreadState.Stopped)
                        {
                            ThreadStart ts = new ThreadStart(CheckPoolThreadState);
                            _managePoolThread = new Thread(ts);
                            _managePoolThread.Start();
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->StartThreadCore异常.");
            }
            return threadStateArgs;
        }

        private KDThreadStateArgs StartWaitingThreadCore(KDThreadStateArgs threadStateArgs)
        {
            KDThreadStateArgs result = threadStateArgs;
            try
            {
                string threadId = threadStateArgs.Id;
                // Waiting work stays queued when the pool is full; the thread that takes it out of
                // the waiting container is the only one that starts it.
                KDThreadStateArgs oldRemove;
                if (!string.IsNullOrWhiteSpace(threadId) && CheckThreadPoolIsRegular()
                    && _waitingThreadContainer.TryRemove(threadId, out oldRemove))
                {
                    result = StartThreadCore(threadStateArgs);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->StartWaitingThreadCore异常.");
            }
            return result;
        }

        /// <summary>
        /// True while the running count is below _maxSize; with a limit of 10 and nine running, one
        /// more may start.
        /// </summary>
        private bool CheckThreadPoolIsRegular()
        {
            bool result = false;
            try
            {
                ///用线程池数量进行预留扩展
                result = _threadContainer.Count < _maxSize;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->CheckThreadPoolIsRegular异常.");
            }
            return result;
        }

        private void CheckPoolThreadState()
        {
            try
            {
                bool isMonitoring = true;
                while (isMonitoring)
                {
                    // Checks every two seconds, so a timeout can be noticed up to about two
                    // seconds late.
                    Thread.Sleep(2000);
                    lock (_managePoolLock)
                    {
                        // With nothing running, the monitor clears its own field and ends; the
                        // next StartThreadCore creates a new one.
                        if (_threadContainer == null || _threadContainer.Count == 0)
                        {
                            isMonitoring = false;
                            _managePoolThread = null;
                        }
                    }
                    if (isMonitoring)
                    {
                        List<string> ids = _threadContainer.Keys.ToList();
                        foreach (string id in ids)
                        {
                            KDThreadStateArgs threadStateArgs;
                            _threadContainer.TryGetValue(id, out threadStateArgs);
                            if (threadStateArgs != null)
                            {
                                Thread thread = threadStateArgs.Thread;
                                // A positive per-item TimeOut takes precedence. Example: with
                                // TimeOut 0 and the default of 60, work started more than 60000 ms
                                // ago is stopped.
                                int timeOutCount = threadStateArgs.TimeOut > 0 ? threadStateArgs.TimeOut : _maxTime;
                                if ((DateTime.Now - threadStateArgs.StartTime).TotalMilliseconds > timeOutCount * 1000)
                                {
                                    StopThread(threadStateArgs.Id, "当前线程执行超时。");
                                }
                                else if (thread != null)
                                {
                                    // Removes entries whose thread has ended without removing
                                    // itself, as after an abort.
                                    if (thread.ThreadState == ThreadState.Aborted || thread.ThreadState == ThreadState.Stopped)
                                    {
                                        FinishedThread(threadStateArgs.Id);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->CheckPoolState异常.");
            }
        }

        private void InvokeCahceThread()
        {
            try
            {
                if (_waitingThreadContainer != null && _waitingThreadContainer.Count > 0)
                {
                    // Starts from the running count and tries one queued item per step.
                    // StartWaitingThreadCore checks capacity again each time, so steps taken once
                    // the pool is full start nothing.
                    int runCount = _threadContainer.Count;
                    // 空余线程执行数量
                    for (int index = runCount; index <= _maxSize; index++)
                    {
                        if (_waitingThreadContainer != null && _waitingThreadContainer.Count > 0)
                        {
                            // Takes whichever queued entry the dictionary yields first, which is
                            // not necessarily the oldest.
                            StartWaitingThreadCore(_waitingThreadContainer.First().Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "KDGuardThreadCenter->InvokeCahceThread异常.");
            }
        }
    }
}
