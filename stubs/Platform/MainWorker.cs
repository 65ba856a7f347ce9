// Stand-in for the host ERP platform: background tasks. Not the real platform code.
using System;
using System.Threading;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.KDThread
{
    /// <summary>How a queued task ended.</summary>
    public class AsynResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }

    public static class MainWorker
    {
        public static void QuequeTask(Action task)
        {
            QuequeTask(task, null);
        }

        /// <summary>
        /// Runs the task later on the thread pool, then the callback (if any). An exception of the
        /// task is logged and handed to the callback.
        /// </summary>
        public static void QuequeTask(Action task, Action<AsynResult> callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                AsynResult result = new AsynResult { Success = true };
                try
                {
                    task();
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Exception = ex;
                    Logger.Error("KDThread", "the queued task failed.", ex);
                }
                if (callback != null)
                {
                    try
                    {
                        callback(result);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("KDThread", "the queued task's callback failed.", ex);
                    }
                }
            });
        }
    }
}
