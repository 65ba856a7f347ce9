/*
 * Manages workers per Context: it adds an IWorker, and removes or stops one by its id.
 */
using Kingdee.BOS.DataCenterContainer;

namespace Kingdee.BOS.App.Guard.Worker
{
    public interface IWorkerManager
    {
        void AddWorker(Context ctx, IWorker worker);

        void Remove(Context ctx, string workerId);

        void Stop(Context ctx, string workerId);
    }
}
