using Kingdee.BOS.Guard.Core;

namespace Kingdee.BOS.App.Guard.Caller
{
    /// <summary>
    /// Receives the progress of a running caller.
    /// </summary>
    public interface IProgressHandler
    {
        void SetProgressStatus(ProgressBar progressBar);
    }
}
