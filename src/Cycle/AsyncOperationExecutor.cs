/*
 * Polls an operation on a one-shot System.Threading.Timer until it returns a non-null value,
 * throws, reaches the iteration cap or runs out of time. Each tick runs the operation once and
 * then re-arms the timer five seconds ahead, and the first tick fires at once. All callbacks run
 * on timer threads, not on the caller's thread.
 */
using System;
using System.Threading;

namespace Kingdee.BOS.App.Guard.Cycle
{
    public class AsyncOperationExecutor
    {
        public int MaxWaitSeconds { get; set; }
        public int MaxIterations { get; set; }

        public AsyncOperationExecutor(int maxWaitSeconds, int maxIterations)
        {
            MaxWaitSeconds = maxWaitSeconds;
            MaxIterations = maxIterations;
        }

        /// <summary>
        /// The method returns immediately; the outcome arrives only through onSuccess or onFailure.
        /// </summary>
        public void Execute<T>(Func<T> operation, Action<T> onSuccess, Action<Exception> onFailure)
        {
            DateTime startTime = DateTime.Now;
            int iterations = 0;

            Timer timer = null;

            timer = new Timer((state) =>
            {
                // For example, with MaxIterations 3 and a long MaxWaitSeconds, the operation runs
                // at about 0, 5 and 10 seconds. The tick at about 15 seconds sees iterations at 3
                // and reports a TimeoutException.
                if (iterations >= MaxIterations || (DateTime.Now - startTime).TotalSeconds > MaxWaitSeconds)
                {
                    timer.Dispose();
                    onFailure(new TimeoutException("操作超时或超过最大迭代次数"));
                    return;
                }

                try
                {
                    T result = operation();
                    // A null result counts as not ready. For a value type T the result is never
                    // null, so the first call succeeds, even with 0.
                    if (result != null)
                    {
                        // onSuccess runs inside the try, so an exception it throws is passed to
                        // onFailure after onSuccess has already been called.
                        onSuccess(result);
                        timer.Dispose();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    onFailure(ex);
                    timer.Dispose();
                    return;
                }

                iterations++;
                // The next tick is armed only when this one has ended, so ticks never overlap.
                timer.Change(5000, Timeout.Infinite); // 5秒间隔
            }, null, Timeout.Infinite, Timeout.Infinite);
            // Started once the timer is assigned, so the first tick can dispose it.
            timer.Change(0, Timeout.Infinite);
        }
    }
}
