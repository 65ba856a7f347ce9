/*
 * Chooses the caller for an instruction from its Ope, compared after ToUpper so "detect" and
 * "Detect" both match DETECT. For DETECT, IsAsyn then picks the asynchronous or synchronous detect
 * caller. A null or empty Ope yields null, which AsyncCallWorker treats as nothing to run, and any
 * other unknown value yields NothingOperactionCaller. The instruction itself must not be null.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;
using System;


namespace Kingdee.BOS.App.Guard.Caller
{
    public class OperactionCallerFactroy
    {
        public virtual IOperactionCaller Create(Context ctx, CallInstruction callInstruction)
        {
            IOperactionCaller operactionCaller = null;
            if (string.IsNullOrEmpty(callInstruction.Ope))
            {
                return operactionCaller;
            }
            switch (callInstruction.Ope.ToUpper())
            {
                case "DETECT":
                    if (callInstruction.IsAsyn)
                    {
                        operactionCaller = new DetectAsynOperactionCaller();
                    }
                    else
                    {
                        operactionCaller = new DetectOperactionCaller();
                    }
                    break;
                case "REPAIR":
                    operactionCaller = new RepairOperactionCaller();
                    break;
                case "STARTUPDATE":
                    operactionCaller = new DetectInfoUpgradeOperactionCaller();
                    break;
                default:
                    operactionCaller = new NothingOperactionCaller(); ;
                    break;
            }
            return operactionCaller;
        }
    }
}
