/*
 * Chooses and drives the worker counter. Every helper call asks the factory for a counter, which
 * defaults to the time-window counter and switches, by app setting, to a no-op or to a plain
 * per-user tally. The factory then passes that choice through the dependency-injection service
 * provider. Both real counters keep their counts in static containers, so building a new counter
 * per call loses nothing.
 */
using System.Collections.Concurrent;
using Kingdee.BOS.DataCenterContainer;

namespace Kingdee.BOS.App.Guard.Worker
{
    /// <summary>
    /// Used when counting is switched off: calls are accepted and discarded, and GetCount always
    /// reports 0.
    /// </summary>
    public class EmptyWorkerCounter : IWorkerCounter
    {
        public void Increment(Context ctx, IWorker worker)
        {
        }

        public void Increment(Context ctx, string workerId)
        {
        }

        public int GetCount(Context ctx)
        {
            return 0;
        }

        public void Decrement(Context ctx, IWorker worker)
        {
        }

        public void Decrement(Context ctx, string workerId)
        {
        }
    }

    public class WorkerCounterHelper
    {
        public static void Increment(Context ctx, IWorker worker)
        {
            // A counter is resolved on every call, and if the provider returns null the call does
            // nothing.
            var counter = WorkerCounterFactory.Create(ctx);
            if (counter != null)
            {
                counter.Increment(ctx, worker);
            }
        }

        public static void Increment(Context ctx, string workerId)
        {
            var counter = WorkerCounterFactory.Create(ctx);
            if (counter != null)
            {
                counter.Increment(ctx, workerId);
            }
        }

        public static int GetCount(Context ctx)
        {
            var counter = WorkerCounterFactory.Create(ctx);
            if (counter != null)
            {
                return counter.GetCount(ctx);
            }

            // Returns 0 when no counter can be resolved, the same as the empty counter.
            return 0;
        }

        public static void Decrement(Context ctx, IWorker worker)
        {
            var counter = WorkerCounterFactory.Create(ctx);
            if (counter != null)
            {
                counter.Decrement(ctx, worker);
            }
        }

        public static void Decrement(Context ctx, string workerId)
        {
            var counter = WorkerCounterFactory.Create(ctx);
            if (counter != null)
            {
                counter.Decrement(ctx, workerId);
            }
        }
    }

    public class WorkerCounterFactory
    {
        public static IWorkerCounter Create(Context ctx)
        {
            IWorkerCounter counter = new UserTimeSpanWorkerCounter();
            // The disable switch is checked first, so it wins when both settings are present. Both
            // checks compare the exact lowercase text, so "False" or "TRUE" leave the default in
            // place.
            if (KDConfiguration.Current != null && KDConfiguration.Current.GetAppSettingItemValue("_isEnabledGuardWorkerCount") == "false")
            {
                counter = new EmptyWorkerCounter();
            }
            else if (KDConfiguration.Current != null && KDConfiguration.Current.GetAppSettingItemValue("_isEnabledGuardUserWorkerCounter") == "true")
            {
                counter = new UserWorkerCounter();
            }

            // The chosen counter is handed to the service provider, and callers use whatever it
            // returns.
            return BOS.DependencyInjection.ServiceProvider.Current.GetService<IWorkerCounter>(counter);
        }
    }

    /// <summary>
    /// Keeps a plain tally per user within each data centre, with no timestamps or worker ids.
    /// </summary>
    public class UserWorkerCountContainer : DataCenterContainer<ConcurrentDictionary<long, int>>
    {
        public void Increment(Context ctx)
        {
            var userId = ctx.UserId;
            var container = GetUserCountContainer(ctx);
            if (container != null)
            {
                // One atomic update, so concurrent increments for the same user are all counted.
                container.AddOrUpdate(userId, 1, (key, count) => count + 1);
            }
        }

        public int GetCount(Context ctx)
        {
            var container = GetUserCountContainer(ctx);
            int count;
            // A user who was never incremented reports 0.
            if (container != null && container.TryGetValue(ctx.UserId, out count))
            {
                return count;
            }

            return 0;
        }

        public void Decrement(Context ctx)
        {
            var userId = ctx.UserId;
            var container = GetUserCountContainer(ctx);
            if (container != null)
            {
                // Decrementing a user with no entry stores 0. A user already at 0 goes to -1;
                // nothing clamps the value. The update is atomic, as in Increment.
                container.AddOrUpdate(userId, 0, (key, count) => count - 1);
            }
        }

        public ConcurrentDictionary<long, int> GetUserCountContainer(Context ctx)
        {
            // One atomic get-or-add, so two first calls for a data centre keep one dictionary.
            return base.GetOrAdd(ctx.DBId, () => new ConcurrentDictionary<long, int>());
        }
    }

    public class UserWorkerCounter : IWorkerCounter
    {
        /// <summary>
        /// Static, so all instances share one tally.
        /// </summary>
        private static UserWorkerCountContainer _dcUserWorkerCountContainer = null;

        static UserWorkerCounter()
        {
            _dcUserWorkerCountContainer = new UserWorkerCountContainer();
        }

        public void Increment(Context ctx, IWorker worker)
        {
            // The worker and its id are ignored, and every call moves the user's count by one.
            // Increments and decrements must therefore be paired to keep the count accurate, and a
            // repeated Increment for the same worker counts twice.
            _dcUserWorkerCountContainer.Increment(ctx);
        }

        public void Increment(Context ctx, string workerId)
        {
            _dcUserWorkerCountContainer.Increment(ctx);
        }

        public int GetCount(Context ctx)
        {
            return _dcUserWorkerCountContainer.GetCount(ctx);
        }

        public void Decrement(Context ctx, IWorker worker)
        {
            _dcUserWorkerCountContainer.Decrement(ctx);
        }

        public void Decrement(Context ctx, string workerId)
        {
            _dcUserWorkerCountContainer.Decrement(ctx);
        }
    }
}
