/*
 * State records a worker result pool keeps per handle: completion, success, message and code. The
 * generic subclass adds a typed Result limited to reference types. The DataCenterContainer
 * subclass for nullable DateTime adds no members.
 */
using System;

namespace Kingdee.BOS.App.Guard.Worker
{
    public class WorkerExecuteState
    {
        public string Handle { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsSuccessed { get; set; }
        public string Message { get; set; }
        public int Code { get; set; }
    }

    public class WorkerResultPoolDataTimeContainer : BOS.DataCenterContainer.DataCenterContainer<DateTime?>
    {

    }

    public class WorkerExecuteResultState<T> : WorkerExecuteState where T : class
    {
        public T Result { get; set; }
    }
}
