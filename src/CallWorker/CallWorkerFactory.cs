/*
 * Singleton factory that maps a type number to a call worker: 0 gives AsyncNormalCallWorker, and 1
 * gives AsyncSiteCallWorker.
 */
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class CallWorkerFactory
    {
        public static CallWorkerFactory Instance { get; private set; }

        static CallWorkerFactory()
        {
            Instance = new CallWorkerFactory();
        }

        public BOS.App.Guard.Worker.IWorker Create(Context ctx, CallInstruction callInstruction, int type)
        {
            switch (type)
            {
                case 0:
                    return new AsyncNormalCallWorker(ctx, callInstruction);
                case 1:
                    return new AsyncSiteCallWorker(ctx, callInstruction);
                // Any other number, such as 2 or -1, falls back to the same worker as type 1.
                default:
                    return new AsyncSiteCallWorker(ctx, callInstruction);
            }
        }
    }
}
