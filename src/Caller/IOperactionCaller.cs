/*
 * IOperactionCallValidtor validates a CallInstruction's parameters for a Context, and
 * IOperactionCaller adds Execute, which returns an object result, and a parameterless Stop.
 */
using Kingdee.BOS.App.Guard.Operation;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.Caller
{
    public interface IOperactionCallValidtor
    {
        ResultInfo ValidateParameter(Context ctx, CallInstruction callInstruction);
    }

    public interface IOperactionCaller : IOperactionCallValidtor
    {
        ResultInfo<object> Execute(Context ctx, CallInstruction callInstruction);

        ResultInfo<object> Stop();
    }
}
