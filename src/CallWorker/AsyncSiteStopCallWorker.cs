/*
 * Asks the guard site to stop the call with a given handle, through
 * GuardCallServiceProxyHelper.NotifyStopCallHandle and the context's DBId. Start succeeds only
 * when both the context and the handle are present and the notification does not throw. Failures
 * are logged and give an unsuccessful result. Stop has no work to undo.
 */
using System;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.App.Guard.Proxy;
namespace Kingdee.BOS.App.Guard.CallWorker
{
    /// <summary>
    /// 异步执行器
    /// </summary>
    public class AsyncSiteStopCallWorker : AbstractWorker
    {
        private Context _ctx;
        private string _handle = string.Empty;

        public AsyncSiteStopCallWorker(string handle, Context ctx)
        {
            _handle = handle;
            _ctx = ctx;
        }


        public override ResultInfo Start()
        {
            ResultInfo agentResultInfo = new ResultInfo();
            Context ctx = _ctx;
            if (ctx==null)
            {
                return agentResultInfo;
            }
            string handle = _handle;
            // A null or empty handle returns before any request is made, with IsSuccessed left
            // unset.
            if (string.IsNullOrEmpty(_handle))
            {
                return agentResultInfo;
            }
            try
            {
                 // The site's reply is ignored, so only an exception marks the attempt as failed.
                 GuardCallServiceProxyHelper.NotifyStopCallHandle(_ctx.DBId,handle);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "notify stop call handle to guard site is error.");
                return agentResultInfo;
            }
            agentResultInfo.IsSuccessed = true;
            return agentResultInfo;
        }

        public override ResultInfo Stop()
        {
            ResultInfo rInfo = new ResultInfo();

            return rInfo;
        }
    }
}
