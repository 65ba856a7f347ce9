/*
 * Despite its name, it returns an IWorkerResultPool created for a Context.
 */
namespace Kingdee.BOS.App.Guard.Worker
{
    public interface IWorkerProvider
    {
        IWorkerResultPool Create(Context ctx);
    }
}
