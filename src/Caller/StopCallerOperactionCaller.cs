/*
 * Handles a stop instruction whose parameters must contain a non-empty "handle" value.
 * ValidateParameter rejects missing parameters, a missing key or an empty value with the same
 * message, and otherwise defers to the base validation. Run reads the same key and returns a
 * successful result.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Guard;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.Caller
{
    /// <summary>
    ///stop caller
    /// </summary>
    public class StopCallerOperactionCaller : AbstractOperactionCaller, IOperactionCaller, IOperactionCallValidtor, ICallerProgress
    {
        public override ResultInfo ValidateParameter(Context ctx, CallInstruction callInstruction)
        {
            var result = new ResultInfo<object>() { IsSuccessed = false };
            // Each of the three checks returns the local failure result, so a rejected instruction
            // never reaches the base validation.
            if (ListUtils.IsEmpty(callInstruction.Paras))
            {
                result.Message = "the parameter is invalid.";
                return result;
            }
            var operationType = string.Empty;
            var paras = callInstruction.Paras;
            // For example, Paras {handle: ""} passes this key check but fails the empty-value
            // check below.
            if (!paras.TryGetValue("handle", out operationType))
            {
                result.Message = "the parameter is invalid.";
                return result;
            }
            if (StringUtils.IsEmpty(operationType))
            {
                result.Message = "the parameter is invalid.";
                return result;
            }
            result.IsSuccessed = true;
            // Only parameters that passed all three checks get here, and it is the base
            // validation's result that is returned.
            return base.ValidateParameter(ctx, callInstruction);
        }
        /// <summary>
        /// run
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public override ResultInfo<object> Run(Context ctx, CallInstruction callInstruction)
        {
            var returnResult = new ResultInfo<object>() { IsSuccessed = true };
            var operationType = string.Empty;
            var paras = callInstruction.Paras;
            // Run only reads the handle value and does not act on it; the result is successful
            // whether or not the key is present.
            if (!paras.TryGetValue("handle", out operationType))
            {
                returnResult.Message = "the parameter is invalid.";
                return returnResult;
            }

            returnResult.IsSuccessed = true;
            return returnResult;
        }
    }
}
