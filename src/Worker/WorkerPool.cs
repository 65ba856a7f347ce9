/*
 * Registers running workers so they can later be found and stopped by id. WorkerManager resolves a
 * pool for the context on each call, and every WorkerPool shares one static store, so a pool
 * object is only a view onto the context's entry in that store. The factory and the manager both
 * hand their default object to the dependency-injection service provider and use what it returns.
 */
using System;
using System.Collections.Concurrent;
using Kingdee.BOS.DataCenterContainer;

namespace Kingdee.BOS.App.Guard.Worker
{
    public class WorkerPoolFactory : IWorkerPoolFactory
    {
        public static IWorkerPoolFactory Current { get; private set; }

        static WorkerPoolFactory()
        {
            Current = new WorkerPoolFactory();
        }

        public IWorkerPool Create(Context ctx)
        {
            var defaultPool = new WorkerPool(ctx);
            return BOS.DependencyInjection.ServiceProvider.Current.GetService<IWorkerPool>(defaultPool);
        }
    }

    public class WorkerManager : IWorkerManager
    {
        public static IWorkerManager GetWorkerManager()
        {
            IWorkerManager service = new WorkerManager();
            return BOS.DependencyInjection.ServiceProvider.Current.GetService<IWorkerManager>(service);
        }

        public void AddWorker(Context ctx, IWorker worker)
        {
            // A new pool is made on each call, and the worker lands in the shared static store,
            // not in this short-lived object.
            var workerPool = WorkerPoolFactory.Current.Create(ctx);
            workerPool.AddWorker(worker);
        }

        public void Remove(Context ctx, string workerid)
        {
            var workerPool = WorkerPoolFactory.Current.Create(ctx);
            workerPool.RemoveWorker(workerid);
        }

        public void Stop(Context ctx, string workerId)
        {
            var workerpool = WorkerPoolFactory.Current.Create(ctx);
            var worker = workerpool.GetWorker(workerId);
            if (worker != null)
            {
                // Stopping does not remove the worker from the pool, so Remove has to be called
                // separately.
                worker.Stop();
            }
        }
    }

    public class WorkerPool : IWorkerPool
    {
        /// <summary>
        /// A static store shared by every pool, holding a dictionary looked up by the pool's
        /// Context.
        /// </summary>
        private static DataCenterDictionaryContainer<IWorker> _workers;

        static WorkerPool()
        {
            _workers = new DataCenterDictionaryContainer<IWorker>();
        }

        public Context Context { get; private set; }

        public WorkerPool(Context ctx)
        {
            this.Context = ctx;
        }

        public void AddWorker(IWorker worker)
        {
            if (worker == null)
            {
                throw new ArgumentNullException();
            }

            if (string.IsNullOrEmpty(worker.Id))
            {
                throw new InvalidOperationException("the worker id is empty or null.");
            }

            var container = GetContianer();
            // TryAdd keeps the first worker for an id, so a second worker added with the same id
            // is silently ignored.
            container.TryAdd(worker.Id, worker);
        }

        public IWorker GetWorker(string workerId)
        {
            // Unlike RemoveWorker, an empty id here returns null instead of throwing.
            if (string.IsNullOrEmpty(workerId))
            {
                return null;
            }

            var container = GetContianer();
            IWorker worker = null;
            if (container.TryGetValue(workerId, out worker))
            {
                return worker;
            }

            return null;
        }

        public void RemoveWorker(string workerId)
        {
            if (string.IsNullOrEmpty(workerId))
            {
                throw new InvalidOperationException("the worker id is empty or null.");
            }

            IWorker worker = null;
            var container = GetContianer();
            container.TryRemove(workerId, out worker);
        }

        public void Clear()
        {
            var container = GetContianer();
            container.Clear();
        }

        private ConcurrentDictionary<string, IWorker> GetContianer()
        {
            var container = _workers.Get(this.Context);
            if (container == null)
            {
                // Ids are matched ignoring case, so "Job1" and "job1" name the same worker.
                container = new ConcurrentDictionary<string, IWorker>(StringComparer.InvariantCultureIgnoreCase);
                _workers.AddOrUpdate(this.Context, container);
            }

            return container;
        }
    }
}
