/*
 * Handles operations the factory does not recognise: validation, execution and stop all report
 * success without doing anything, so such a job completes successfully with no result.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.Caller
{
    public class NothingOperactionCaller : IOperactionCaller
    {
        public ResultInfo ValidateParameter(Context ctx, CallInstruction callInstruction)
        {
            return new ResultInfo() { IsSuccessed = true }; ;
        }

        public ResultInfo<object> Execute(Context ctx, CallInstruction callInstruction)
        {
            return new ResultInfo<object>() { IsSuccessed = true };
        }

        public ResultInfo<object> Stop()
        {
            return new ResultInfo<object>() { IsSuccessed = true };
        }
    }
}
