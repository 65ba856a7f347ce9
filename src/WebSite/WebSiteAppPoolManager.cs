/*
 * Process-wide singleton that asks WebSiteAppPool for the pool name on first use and caches it.
 */
namespace Kingdee.BOS.App.Guard.WebSite
{
    public class WebSiteAppPoolManager
    {
        public static WebSiteAppPoolManager Current { get; private set; }
        static WebSiteAppPoolManager()
        {
            Current = new WebSiteAppPoolManager();
        }

        string _pooName = null;

        public string GetPoolName()
        {
            // Null means not yet resolved, so a null lookup result is retried on the next call,
            // while an empty result from a failed lookup is cached; with no locking, concurrent
            // first calls may each run the lookup.
            if (_pooName == null)
            {
                WebSiteAppPool waPool = new WebSiteAppPool();
                _pooName = waPool.GetAppPoolId();
            }
            return _pooName;
        }
    }
}
