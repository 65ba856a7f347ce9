/*
 * Contract that validates a CallInstruction for a Context, returning a ResultInfo.
 */
namespace Kingdee.BOS.App.Guard.Operation
{
    public interface ICallInstructionValidator
    {
        Kingdee.BOS.Guard.Core.ResultInfo Validate(Context ctx, Kingdee.BOS.Guard.Entity.CallInstruction callInstruction);
    }
}
