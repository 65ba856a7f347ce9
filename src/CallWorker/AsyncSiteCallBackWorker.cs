/*
 * Tells the cloud site, through GuardCallServiceProxyHelper.NotifyCallBack, that the call
 * identified by a handle has called back, using the database id from the context. Start gives an
 * unsuccessful result without contacting the site when the context or the instruction is null. The
 * site's reply is logged at both debug and info level. Any exception is logged and turned into an
 * unsuccessful result. Stop does nothing and returns a fresh ResultInfo.
 */
using System;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.App.Guard.Proxy;
namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class AsyncSiteCallBackWorker : IWorker
    {

        private string _id;
        private Context _ctx;
        private CallInstruction _callInstruction;
        private string _handle;
        public AsyncSiteCallBackWorker(Context ctx,CallInstruction callInstruction, string handle)
        {
            // A new GUID with its dashes removed, which gives 32 hex characters per instance.
            _id = Guid.NewGuid().ToString().Replace("-", "");
            _ctx = ctx;
            _callInstruction = callInstruction;
            _handle = handle;
        }

        /// <summary>
        /// IWorker接口成员
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
        }

        public string GetId()
        {
            return _id;
        }

        public ResultInfo Start()
        {

            ResultInfo rInfo = new ResultInfo();
            Context ctx = _ctx;
            if (ctx == null)
            {
                return rInfo;
            }
            // The instruction is only tested for null here and is not sent with the notification.
            if (_callInstruction==null)
            {
                return rInfo;
            }

            try
            {
                // The reply's own IsSuccessed does not feed into rInfo. This worker counts as
                // successful whenever the call returns without throwing.
                ResultInfo sResultInfo = GuardCallServiceProxyHelper.NotifyCallBack(_ctx.DBId, _handle);
                LogHelper.Debug("get cloud site call back result.IsSuccessed:{0},msg:{1}", sResultInfo.IsSuccessed, sResultInfo.Message);
                LogHelper.Info(true,"get cloud site call back result.IsSuccessed:{0},msg:{1}", sResultInfo.IsSuccessed, sResultInfo.Message);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "notify call call back to cloud site is error.");
                return rInfo;
            }
            rInfo.IsSuccessed = true;
            return rInfo;
        }

        public ResultInfo Stop()
        {
            ResultInfo rInfo = new ResultInfo();


            return rInfo;
        }

    }
}
