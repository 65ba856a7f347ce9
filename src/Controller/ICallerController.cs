/*
 * Decides, per Context and CallInstruction, whether a worker may start, returning a ResultInfo.
 */
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.Controller
{
    public interface ICallerController
    {
        Kingdee.BOS.Guard.Core.ResultInfo IsCanStarWorker(Context ctx, CallInstruction callInstruction);
    }
}
