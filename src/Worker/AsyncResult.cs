/*
 * WorkerResult that adds a completion flag and an IsLosed flag; its constructors are internal, so
 * only this assembly creates instances, as AsyncWorker does after each run.
 */
using System;

namespace Kingdee.BOS.App.Guard.Worker
{
    public class AsyncResult : WorkerResult
    {
        internal AsyncResult(bool isComeleate, string message = null)
            : base(message, null)
        {
            this.IsCompelete = isComeleate;
        }

        internal AsyncResult(object obj, bool isComeleate, string message = null, Exception ex = null)
            : base(message, ex)
        {
            this.Result = obj;
            this.IsCompelete = isComeleate;
        }
        public bool IsCompelete { get; internal set; }
        public bool IsLosed { get; set; }
    }
}
