/*
 * Static helpers that sign a database id and handle and send them to a local site through
 * GuardCallServiceProxy. Each call builds a new signer and proxy, resolves the host URL and logs
 * it at debug level. It then returns the proxy's result unchanged. NotifyCallHandle and
 * NotifyStopCallHandle send to the local guard site, and NotifyCallBack sends to the local main
 * web site.
 */
using Kingdee.BOS.App.Guard.Utils;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.ServiceFacade.KDServiceClient;
using System.Web;
namespace Kingdee.BOS.App.Guard.Proxy
{
    public class GuardCallServiceProxyHelper
    {
        /// <summary>
        /// 构造及发起调用本地站点服务方法
        /// </summary>
        /// <param name="dbId">数据中心id</param>
        /// <param name="handle">调用操作句柄</param>
        /// <returns></returns>
        public static ResultInfo NotifyCallHandle(string dbId, string handle)
        {
            GuardCallServiceParameterSigner signer = new GuardCallServiceParameterSigner();
            // The signature covers only dbId and handle, so the same pair always yields the same
            // sign.
            string sign = signer.GetParameterSigner(dbId, handle);
            GuardCallServiceProxy proxyCore = new GuardCallServiceProxy();
            string hostUrl = GuardSiteUtils.GetLocalHostGuradWebSiteUrl();
            LogHelper.Debug("get cloud gurad site url :{0}", hostUrl);
            proxyCore.HostURL = hostUrl;
            return proxyCore.NotifyCallHandle(dbId, handle, sign);
        }

        public static ResultInfo NotifyStopCallHandle(string dbId, string handle)
        {
            GuardCallServiceParameterSigner signer = new GuardCallServiceParameterSigner();
            string sign = signer.GetParameterSigner(dbId, handle);
            GuardCallServiceProxy proxyCore = new GuardCallServiceProxy();
            string hostUrl = GuardSiteUtils.GetLocalHostGuradWebSiteUrl();
            LogHelper.Debug("get cloud gurad site url :{0}", hostUrl);
            proxyCore.HostURL = hostUrl;
            return proxyCore.NotifyStopCallHandle(dbId, handle, sign);
        }

        public static ResultInfo NotifyCallBack(string dbId, string handle)
        {
            GuardCallServiceParameterSigner signer = new GuardCallServiceParameterSigner();
            string sign = signer.GetParameterSigner(dbId, handle);
            GuardCallServiceProxy proxyCore = new GuardCallServiceProxy();
            // Unlike the two methods above, this one uses the main site URL instead of the guard
            // site URL.
            string hostUrl = GuardSiteUtils.GetLocalHostWebSiteUrl();
            LogHelper.Debug("get cloud site url :{0}", hostUrl);
            proxyCore.HostURL = hostUrl;
            return proxyCore.NotifyCallBack(dbId, handle, sign);
        }
    }
}
