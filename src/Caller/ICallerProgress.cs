/*
 * Contract for attaching IProgressHandler instances to a caller's progress reporting.
 */
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.Caller
{
    public interface ICallerProgress
    {
        void AddProgressHandler(IProgressHandler progressHandler);
    }
}
