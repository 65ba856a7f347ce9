/*
 * Contract to start, reload assemblies for, and stop an application handler.
 */
namespace Kingdee.BOS.App.Guard.App
{
    public interface IAppHandler
    {
        void Start();
        void ReloadAssebmly();
        void Stop();
    }
}
