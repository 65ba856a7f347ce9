/*
 * Runs call instructions that a main site hands to this guard site, addressed by handle, with
 * every request checked by the sign of its dbId and handle. NotifyCallHandle reads the ready
 * instruction for the handle and marks it running. It then starts an AsyncCallWorker and records
 * it in a static map shared by all instances. When the worker finishes, its callback removes the
 * entry, marks the instruction finished and starts a worker that reports back to the main site.
 * NotifyStopCallHandle can only reach a worker while it is in that map.
 */
using System.Collections.Concurrent;
using Kingdee.BOS.App.Guard.CallWorker;
using Kingdee.BOS.App.Guard.Data.Proivder;
using Kingdee.BOS.App.Guard.Proxy;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Guard.ServiceFacade
{
    /// <summary>
    /// 站点调用服务：接收 GuardCallServiceProxy 的通知。
    /// Guard站点按句柄读取调用指令并在本站点异步执行，完成后回调主站点。
    /// </summary>
    public class GuardCallService
    {
        /// <summary>
        /// 正在执行的调用，按主站点的句柄登记
        /// </summary>
        private static readonly ConcurrentDictionary<string, AsyncCallWorker> _workers = new ConcurrentDictionary<string, AsyncCallWorker>();

        public ResultInfo TestConnected()
        {
            return new ResultInfo() { IsSuccessed = true };
        }

        public ResultInfo NotifyCallHandle(string dbId, string handle, string sign)
        {
            if (!IsValidSign(dbId, handle, sign))
            {
                return new ResultInfo() { Message = "the sign is invalid." };
            }
            var ctx = new Context() { DBId = dbId };
            // A null result means no ready instruction exists for this handle, so nothing is
            // marked running and no worker is started.
            var detectionCD = DataProviderFactory.Create().GetDetectionCDReader(ctx).ReadIsReady(handle);
            if (detectionCD == null)
            {
                return new ResultInfo() { Message = "the call instruction is not exist." };
            }
            var callInstruction = KDObjectConverter.DeserializeObject<CallInstruction>(detectionCD.DetectionCD);
            var writer = DataProviderFactory.Create().GetDetectionCDWriter(ctx);
            writer.SetRuning(handle);
            var worker = new AsyncCallWorker(handle, ctx, callInstruction);
            // The entry is removed before anything else, so a stop request arriving during the
            // finish steps is answered "not running" and never reaches a finished worker.
            worker.SetCallBackHandler((workerInfo, workerResult) =>
            {
                AsyncCallWorker removed;
                _workers.TryRemove(handle, out removed);
                writer.SetRunFinished(handle);
                new AsyncSiteCallBackWorker(ctx, callInstruction, handle).Start();
            });
            // Registered before Start, so a worker that completes at once still finds its entry
            // for the callback to remove. A repeated handle replaces the earlier entry.
            _workers[handle] = worker;
            LogHelper.Info(true, "guard site call handle start.handle:{0},ope:{1}", handle, callInstruction.Ope);
            worker.Start();
            return new ResultInfo() { IsSuccessed = true };
        }

        public ResultInfo NotifyStopCallHandle(string dbId, string handle, string sign)
        {
            if (!IsValidSign(dbId, handle, sign))
            {
                return new ResultInfo() { Message = "the sign is invalid." };
            }
            AsyncCallWorker worker;
            // Only workers started by this process are found, because the map is static and in
            // memory.
            if (!_workers.TryGetValue(handle, out worker))
            {
                return new ResultInfo() { Message = "the call handle is not running." };
            }
            worker.Stop();
            return new ResultInfo() { IsSuccessed = true };
        }

        public ResultInfo NotifyCallBack(string dbId, string handle, string sign)
        {
            if (!IsValidSign(dbId, handle, sign))
            {
                return new ResultInfo() { Message = "the sign is invalid." };
            }
            LogHelper.Info(true, "the call handle is finished on guard site.handle:{0}", handle);
            return new ResultInfo() { IsSuccessed = true };
        }

        private static bool IsValidSign(string dbId, string handle, string sign)
        {
            // An exact, case-sensitive string comparison: the caller's sign must equal the value
            // the signer computes from the same dbId and handle.
            return new GuardCallServiceParameterSigner().GetParameterSigner(dbId, handle) == sign;
        }
    }
}
