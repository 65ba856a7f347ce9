/*
 * Counts a user's active workers by when each was last seen, not by a running total. The counter
 * forwards ids to one static container that maps data centre id to user id to a per-worker
 * timestamp. Increment records the current time for the worker id, Decrement deletes it, and
 * GetCount counts the ids stamped within the window. Stale stamps are also pruned during
 * Increment, at most once every 30 minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.DataCenterContainer;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Worker
{
    public class UserTimeSpanWorkerCounter : IWorkerCounter
    {
        /// <summary>
        /// Static, so every counter instance shares the same counts, including the fresh ones the
        /// factory builds on each call.
        /// </summary>
        private static UserTimeSpanWorkerCountContainer _dcUserWorkerCountContainer = null;

        static UserTimeSpanWorkerCounter()
        {
            _dcUserWorkerCountContainer = new UserTimeSpanWorkerCountContainer();
        }

        public void Increment(Context ctx, IWorker worker)
        {
            // Null workers and empty ids are ignored rather than counted.
            if (worker != null && !string.IsNullOrEmpty(worker.Id))
            {
                _dcUserWorkerCountContainer.Increment(ctx, worker.Id);
            }
        }

        public void Increment(Context ctx, string workerId)
        {
            if (!string.IsNullOrEmpty(workerId))
            {
                _dcUserWorkerCountContainer.Increment(ctx, workerId);
            }
        }

        public int GetCount(Context ctx)
        {
            return _dcUserWorkerCountContainer.GetCount(ctx);
        }

        public void Decrement(Context ctx, IWorker worker)
        {
            if (worker != null && !string.IsNullOrEmpty(worker.Id))
            {
                _dcUserWorkerCountContainer.Decrement(ctx, worker.Id);
            }
        }

        public void Decrement(Context ctx, string workerId)
        {
            if (!string.IsNullOrEmpty(workerId))
            {
                _dcUserWorkerCountContainer.Decrement(ctx, workerId);
            }
        }
    }

    public class UserTimeSpanWorkerCountContainer : DataCenterContainer<ConcurrentDictionary<long, WorkerTimeStateContainer>>
    {
        /// <summary>
        /// Held as a negative span, so adding it to now gives the start of the counting window.
        /// </summary>
        private TimeSpan _timeSpan;
        private DateTime _lastClearTime;

        /// <summary>
        /// Runs the default constructor first, then replaces the window only for a positive span: 5
        /// minutes becomes -5 minutes, while zero or negative keeps the configured value.
        /// </summary>
        public UserTimeSpanWorkerCountContainer(TimeSpan timeSpan) : this()
        {
            if (timeSpan.Ticks > 0)
            {
                _timeSpan = new TimeSpan(timeSpan.Ticks * -1);
            }
        }

        public UserTimeSpanWorkerCountContainer()
        {
            TimeSpan timeSpan = new TimeSpan(0, -1, 0);
            _lastClearTime = DateTime.Now;

            // The setting is read as whole seconds and used only above 3. For example, "10" gives
            // a 10-second window, while "3", "abc" or a missing setting leave the 1-minute
            // default.
            var guardCountTimeSpan = KDConfiguration.Current != null ? KDConfiguration.Current.GetAppSettingItemValue("_guardUserCountTimpSpan") : string.Empty;
            if (!StringUtils.IsEmpty(guardCountTimeSpan))
            {
                var iSecond = 0;
                if (int.TryParse(guardCountTimeSpan, out iSecond) && iSecond > 3)
                {
                    timeSpan = new TimeSpan(0, 0, -1 * iSecond);
                }
            }

            _timeSpan = timeSpan;
        }

        public void Increment(Context ctx, string strWorkId)
        {
            long nUserId = ctx.UserId;
            WorkerTimeStateContainer container = GetOrAddCountContainer(ctx, ctx.UserId);
            if (container != null)
            {
                DateTime dtNow = DateTime.Now;

                // The last-sweep time is one value for the whole container, shared by all data
                // centres and users, and the sweep prunes only the container of the user whose
                // call triggers it. With a 1-minute window, a sweep at time T removes ids last
                // stamped more than a minute before T.
                if (_lastClearTime.AddMinutes(30) < dtNow)
                {
                    _lastClearTime = dtNow;
                    DateTime dtMinTime = dtNow.Add(_timeSpan);
                    container.ClearLessThenTime(dtMinTime);
                }
                // This runs after the sweep, so the sweep never removes the current worker's fresh
                // stamp. A repeated id just gets its time renewed.
                container.Set(strWorkId, dtNow);
            }
        }

        public int GetCount(Context ctx)
        {
            WorkerTimeStateContainer container = GetOrAddCountContainer(ctx, ctx.UserId);
            if (container != null)
            {
                // Counts only stamps strictly after now plus the negative window. With 1 minute, a
                // worker stamped 30 seconds ago counts and one stamped 90 seconds ago does not.
                DateTime dtMinTime = DateTime.Now.Add(_timeSpan);
                return container.GetMoreThenCount(dtMinTime);
            }

            return 0;
        }

        public void Decrement(Context ctx, string strWorkId)
        {
            long nUserId = ctx.UserId;
            WorkerTimeStateContainer container = GetOrAddCountContainer(ctx, ctx.UserId);
            if (container != null)
            {
                container.RemoveWorkerId(strWorkId);
            }
        }

        /// <summary>
        /// Creates the user's entry on first use. If another thread adds first, its entry is the
        /// one returned, so every caller writes to the stored instance.
        /// </summary>
        public WorkerTimeStateContainer GetOrAddCountContainer(Context ctx, long userId)
        {
            var container = GetUserCountContainer(ctx);
            return container.GetOrAdd(userId, key => new WorkerTimeStateContainer());
        }

        public ConcurrentDictionary<long, WorkerTimeStateContainer> GetUserCountContainer(Context ctx)
        {
            // One atomic get-or-add, so two first calls for a data centre keep one dictionary.
            return base.GetOrAdd(ctx.DBId, () => new ConcurrentDictionary<long, WorkerTimeStateContainer>());
        }
    }

    public class WorkerTimeStateContainer : ConcurrentDictionary<string, DateTime>
    {
        public void Set(string strWorkerId, DateTime dtTime)
        {
            DateTime dt;
            // Replaces an existing stamp by removing it before adding, since TryAdd does not
            // overwrite.
            if (this.TryGetValue(strWorkerId, out dt))
            {
                this.TryRemove(strWorkerId, out dt);
            }

            this.TryAdd(strWorkerId, dtTime);
        }

        public void ClearLessThenTime(DateTime minTime)
        {
            // Works on a snapshot of the keys and removes in a second pass, so the dictionary is
            // not changed while it is scanned. Keys that other threads remove in the meantime are
            // skipped.
            var keys = this.Keys.ToList();
            var listRemovedKey = new List<string>();

            DateTime dt;

            foreach (string strKey in keys)
            {
                if (this.TryGetValue(strKey, out dt))
                {
                    if (dt < minTime)
                    {
                        listRemovedKey.Add(strKey);
                    }
                }
            }

            if (listRemovedKey.Count > 0)
            {
                foreach (string strKey in listRemovedKey)
                {
                    this.TryRemove(strKey, out _);
                }
            }
        }

        public void RemoveWorkerId(string strWrokerId)
        {
            DateTime dt;
            this.TryRemove(strWrokerId, out dt);
        }

        public int GetMoreThenCount(DateTime minTime)
        {
            int nCount = 0;
            // Counts over a snapshot of the values, so concurrent changes do not affect this pass.
            var values = this.Values.ToList();

            foreach (DateTime dtValue in values)
            {
                if (dtValue > minTime)
                {
                    nCount = nCount + 1;
                }
            }

            return nCount;
        }
    }
}
