/*
 * Singleton factory for result pools: type 0 gives a WorkerResultPool keyed by the context's DBId,
 * and type 1 gives a WorkerResultDataCenterPool built from the whole context.
 */
namespace Kingdee.BOS.App.Guard.Worker
{
    public class WorkerResultPoolFactory
    {
        public static WorkerResultPoolFactory Instance { get; private set; }

        static WorkerResultPoolFactory()
        {
            Instance = new WorkerResultPoolFactory();
        }

        public IWorkerResultPool Create(Context ctx, int type)
        {
            switch (type)
            {
                case 0:
                    // ctx is dereferenced for DBId, so a null context throws on this path.
                    return new WorkerResultPool(ctx.DBId);
                case 1:
                    return new WorkerResultDataCenterPool(ctx);
                default:
                    // Any number other than 0 or 1 falls back to the data center pool, matching
                    // type 1.
                    return new WorkerResultDataCenterPool(ctx);
            }
        }
    }
}
