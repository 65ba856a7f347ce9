/*
 * Concrete validator with no rules of its own; Validate defers entirely to the base operation-name
 * check.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Operation
{
    public class NormalCallInstructionValidator : AbstractCallInstructionValidator
    {
        public override ResultInfo Validate(Context ctx, CallInstruction callInstruction)
        {
            return base.Validate(ctx, callInstruction);
        }
    }
}
