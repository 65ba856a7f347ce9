/*
 * Default app pool name that GuardWebSiteValidator compares with when no configured override is
 * set.
 */
namespace Kingdee.BOS.App.Guard.WebSite
{
    public class ConstWebSiteAppPool
    {
        public const string Guard_WebSite_AppPool_Name = "K3CloudGuard";
    }
}
