/*
 * Always returns a new NormalCallInstructionValidator, ignoring both the context and the
 * instruction.
 */
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.Operation
{
    public class CallInstructionValidatorFactory
    {
        public ICallInstructionValidator Create(Context ctx, CallInstruction callInstruction)
        {
            return new NormalCallInstructionValidator();
        }
    }
}
