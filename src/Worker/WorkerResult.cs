/*
 * Outcome passed to worker callbacks. Exception and Message have internal setters, so code outside
 * this assembly can set them only through the two-argument constructor.
 */
using System;

namespace Kingdee.BOS.App.Guard.Worker
{
    public class WorkerResult
    {
        public WorkerResult()
        {
        }

        public WorkerResult(string message, Exception ex)
        {
            Message = message;
            Exception = ex;
        }

        public object Result { get; set; }
        public WorkerState WorkState { get; set; }
        public Exception Exception { get; internal set; }
        public string Message { get; internal set; }
    }
}
