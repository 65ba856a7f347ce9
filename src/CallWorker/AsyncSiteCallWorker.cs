/*
 * Writes a serialized call instruction under a fresh id and then asks the guard site to handle
 * that id for the context's database. Start reports IsSuccessed only when the write and the
 * notification both finish without throwing. A missing context or instruction returns a new
 * ResultInfo with nothing set. A static timestamp shared by every instance lets Clear run on the
 * writer at most once an hour. Stop does nothing.
 */
using System;

using Kingdee.BOS.App.Guard.Data.Proivder;
using Kingdee.BOS.App.Guard.Proxy;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.App.Guard.CallWorker
{
    public class AsyncSiteCallWorker : IWorker
    {
        /// <summary>
        /// Shared across all instances and starts at DateTime.MinValue, so MinValue plus one hour
        /// is earlier than now and the first successful write in the process triggers Clear.
        /// </summary>
        private static DateTime _lastClearTime;
        private string _id;
        private Context _ctx;
        private CallInstruction _callInstruction;

        static AsyncSiteCallWorker()
        {
            _lastClearTime = DateTime.MinValue;
            _lastClearTime = DateTime.MinValue;
        }

        public AsyncSiteCallWorker(Context ctx, CallInstruction callInstruction)
        {
            // A Guid with its dashes removed, giving 32 hex characters; the same value keys the
            // written record and is the handle sent to the guard site.
            _id = System.Guid.NewGuid().ToString().Replace("-", "");
            _ctx = ctx;
            _callInstruction = callInstruction;
        }

        public string Id
        {
            get { return _id; }
        }

        public string GetId()
        {
            return _id;
        }

        public ResultInfo Start()
        {
            ResultInfo ri = new ResultInfo();
            Context ctx = _ctx;
            if (ctx == null)
            {
                return ri;
            }
            if (this._callInstruction == null)
            {
                return ri;
            }

            try
            {
                IDataProvider idp = DataProviderFactory.Create();
                Data.Writer.IDetectionCDWriter detectionSiteWriter = idp.GetDetectionCDWriter(ctx);
                string insStr = KDObjectConverter.SerializeObject(this._callInstruction);
                // The record is written before the notification because only the id, not the
                // instruction, is passed to the guard site.
                detectionSiteWriter.Write(_id, insStr);
                //数据已经写入成功
                if (_lastClearTime.Add(new TimeSpan(1, 0, 0)) < DateTime.Now)
                {
                    // The timestamp moves before Clear runs, so if Clear throws, the next attempt
                    // still waits an hour, and Start returns through the catch below even though
                    // the write succeeded.
                    _lastClearTime = DateTime.Now;
                    detectionSiteWriter.Clear();
                }
            }
            catch (Exception ex)
            {
                // A failed write or clear returns without setting Code or Message on the result.
                LogHelper.Info("async call is error.msg:{0}", ex.Message);
                LogHelper.Debug("async call is error.msg:{0},stack:{1}", ex.Message, ex.ToString());
                return ri;
            }
            //通知CloudGuard站点..
            try
            {
                // Only a thrown exception counts as failure here; an unsuccessful notifyInfo is
                // logged, and Start still reports success.
                ResultInfo notifyInfo =
                    //@按照当前数据库进行处理
                    GuardCallServiceProxyHelper.NotifyCallHandle(_ctx.DBId, Id);
                LogHelper.Debug("get guard site call result.IsSuccessed:{0},msg:{1}", notifyInfo.IsSuccessed, notifyInfo.Message);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "notify call handle to guard site is error.");
                // 10004 marks a notification that threw, as distinct from a failed write, which
                // leaves Code unset.
                ri.Code = 10004;
                ri.Message = "the cloud guard site is can not connect.please try again later.";
                return ri;
            }
            ri.IsSuccessed = true;
            return ri;
        }

        public ResultInfo Stop()
        {
            ResultInfo ri = new ResultInfo();
            return ri;
        }
    }
}
