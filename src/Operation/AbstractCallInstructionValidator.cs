/*
 * Base validator for call instructions. Validate succeeds only when the instruction's Ope matches,
 * ignoring case, the name of one of three GuardOperation values: CallUrl, CallFrom or CallDll.
 * Subclasses can override Validate and call the base to keep this check.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Operation
{
    public abstract class AbstractCallInstructionValidator : ICallInstructionValidator
    {
        public virtual ResultInfo Validate(Context ctx, CallInstruction callInstruction)
        {
            ResultInfo ri = new ResultInfo();
            // callInstruction is dereferenced without a check, so a null instruction throws
            // instead of failing validation.
            bool isValidOpe = this.IsValidOperation(callInstruction.Ope);
            if (!isValidOpe)
            {
                ri.IsSuccessed = false;
                // Only Message is set on failure; Code keeps its default.
                ri.Message = "the parameter ope is invalid.";
                return ri;
            }
            ri.IsSuccessed = true;
            return ri;
        }

        private bool IsValidOperation(string ope)
        {
            if (StringUtils.IsEmpty(ope))
            {
                return false;
            }
            // The check compares enum names as text: "callurl" passes, while an empty or unlisted
            // name is rejected.
            if (!StringUtils.EqualsIgnoreCase(ope.ToString(), GuardOperation.CallUrl.ToString())
                && !StringUtils.EqualsIgnoreCase(ope.ToString(), GuardOperation.CallFrom.ToString())
               && !StringUtils.EqualsIgnoreCase(ope.ToString(), GuardOperation.CallDll.ToString()))
            {
                return false;
            }
            return true;
        }
    }
}
