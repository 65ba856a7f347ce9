/*
 * Stores worker execution state and typed results keyed by a handle string, with both generic and
 * object-typed setters. Refresh is a maintenance hook whose effect depends on the implementation.
 */
using Kingdee.BOS.Guard.Core;

namespace Kingdee.BOS.App.Guard.Worker
{
    public interface IWorkerResultPool
    {
        WorkerExecuteResultState<T> GetWorkerExecuteResult<T>(string handle) where T : class, new();
        WorkerExecuteState GetWorkerExecuteState(string handle);
        void SetWorkerExecuteResult<T>(string handle, WorkerExecuteResultState<T> workerExecuteResultState) where T : class, new();
        void SetWorkerExecuteResult(string handle, WorkerExecuteResultState workerExecuteResultState);
        void Refresh();
    }
}
