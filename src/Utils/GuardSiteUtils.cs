/*
 * Builds the base address of the guard site and of the main site on this machine. Each method
 * starts from a fixed default. When an HTTP request is in progress, it rebuilds the address from
 * that request's scheme and port on localhost. A non-empty app setting then replaces whatever was
 * built and is used as written.
 */
using System;
using System.Web;

using Kingdee.BOS.App;

namespace Kingdee.BOS.App.Guard.Utils
{
    public class GuardSiteUtils
    {
        public static string GetLocalHostGuradWebSiteUrl()
        {
            string defaultUrl = "http://localhost/K3CloudGuard/";
            HttpContext httpContext = HttpContext.Current;
            if (httpContext != null && httpContext.Request != null)
            {
                HttpRequest request = httpContext.Request;
                // Uri.Port gives the scheme's default port when none is explicit, so the fallback
                // to 80 applies only to a non-positive value.
                int port = request.Url.Port;
                if (port <= 0)
                {
                    port = 80;
                }
                // The port is always written out: an https request on 443 yields localhost with an
                // explicit :443 before the guard path.
                defaultUrl = String.Format("{0}://localhost:{1}/K3CloudGuard/",request.Url.Scheme, port);
            }
            if (KDConfiguration.Current != null)
            {
                string guardSiteUrl = KDConfiguration.Current.GetAppSettingItemValue("GuardSiteUrl");
                if (!string.IsNullOrEmpty(guardSiteUrl))
                {
                    defaultUrl = guardSiteUrl;
                }
            }
            return defaultUrl;
        }


        public static string GetLocalHostWebSiteUrl()
        {
            string defaultUrl = "http://localhost/K3Cloud/";
            HttpContext httpContext = HttpContext.Current;
            if (httpContext != null && httpContext.Request != null)
            {
                HttpRequest request = httpContext.Request;
                int port = request.Url.Port;
                // Here the address is rebuilt only off port 80, so a request on 8080 yields
                // localhost:8080, while any request on 80 keeps the default http address
                // regardless of its scheme.
                if (port != 80)
                {
                    defaultUrl = String.Format("{0}://localhost:{1}/K3Cloud/", request.Url.Scheme, port);
                }
            }
            if (KDConfiguration.Current != null)
            {
                // Overrides the guard site's setting name in the other method; an empty or missing
                // value keeps the computed address.
                string guardSiteUrl = KDConfiguration.Current.GetAppSettingItemValue("GuardK3CloudSiteUrl");
                if (!string.IsNullOrEmpty(guardSiteUrl))
                {
                    defaultUrl = guardSiteUrl;
                }
            }
            return defaultUrl;
        }
    }
}
