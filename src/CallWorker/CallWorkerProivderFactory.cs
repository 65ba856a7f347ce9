/*
 * Chooses the call-worker provider from app settings. AsyncSiteCallWorkerProivder is the default,
 * and it is kept when "_isCallAsyncLocalGurad" is "true". Otherwise "_isCallAsyncLocal" set to
 * "true" switches to AsyncCallWorkerProivder.
 */
using Kingdee.BOS.DependencyInjection;
namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class CallWorkerProivderFactory
    {
        public static ICallWorkerProivder Create()
        {
            ICallWorkerProivder icwp = new AsyncSiteCallWorkerProivder();
            // The "_isCallAsyncLocalGurad" branch is checked first, so it wins when both settings
            // are "true".
            if (KDConfiguration.Current!=null && KDConfiguration.Current.GetAppSettingItemValue("_isCallAsyncLocalGurad") == "true")
            {
                icwp = new AsyncSiteCallWorkerProivder();
            }
            else if (KDConfiguration.Current != null && KDConfiguration.Current.GetAppSettingItemValue("_isCallAsyncLocal") == "true")
            {
                icwp = new AsyncCallWorkerProivder();
            }
            // The provider chosen above is passed to ServiceProvider.Current.GetService, and what
            // that call returns is the result.
            icwp = ServiceProvider.Current.GetService<ICallWorkerProivder>(icwp);
            return icwp;
        }
    }
}
