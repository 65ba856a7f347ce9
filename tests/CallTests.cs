/*
 * Xunit tests of GuardAppService.Call and the calls that follow it. A call returns a handle at
 * once and runs in the background; the tests poll the state by that handle and then read the
 * detection or repair result. They cover synchronous, asynchronous and local runs, stopping,
 * refusals at the start, per-user worker counting, the guard thread pool and the detection log.
 * The constructor calls GuardEnvironment.Start before each test, and settings a test changes are
 * set back to null in finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.Entity.KDThreadEntity;
using Xunit;

namespace Kingdee.BOS.App.Guard.Tests
{
    public class CallTests
    {
        /// <summary>
        /// Three ids of loaded items plus "unknown", which is not among the four items
        /// AppStartTests expects to be loaded. AssertItemResults relies on this order.
        /// </summary>
        private const string Ids = "item-pass,item-fail,unknown,item-throw";

        public CallTests()
        {
            GuardEnvironment.Start();
        }

        /// <summary>
        /// isAsyn picks the asynchronous form of the instruction. Whichever form is used, the
        /// result is read by the completed state's DetectionResultId, and the worker must end with
        /// this exact completion message.
        /// </summary>
        private static DetectionCallResult Detect(bool isAsyn)
        {
            var service = new GuardAppService();
            var start = service.Call(GuardEnvironment.Ctx, GuardEnvironment.Instruction("DETECT", Ids, isAsyn));
            Assert.True(start.IsSuccessed, start.Message);
            var state = GuardEnvironment.WaitCompleted(start.Handle);
            Assert.True(state.IsCompleted);
            Assert.True(state.IsSuccessed);
            Assert.Equal("call worker run is completed.", state.Message);
            return service.GetDetectionResult(GuardEnvironment.Ctx, state.DetectionResultId);
        }

        private static void AssertItemResults(DetectionCallResult result)
        {
            // One result per requested id, in request order, including one for the id that has no
            // item.
            Assert.Equal(Ids.Split(','), result.ItemResults.Select(x => x.Id));
            // Only the first item passes. The other three share status -1 and differ by Code:
            // "unknown" at index 2 has 3, and "item-throw" at index 3 has 1.
            Assert.Equal(new[] { 1, -1, -1, -1 }, result.ItemResults.Select(x => x.Status));
            Assert.Equal(new[] { true, false, false, false }, result.ItemResults.Select(x => x.IsSuccessed));
            Assert.Equal(3, result.ItemResults[2].Code);
            Assert.Equal(1, result.ItemResults[3].Code);
            // The first item's BeginTime must fall within the last five minutes and not after its
            // EndTime, so both times have to be set and in order.
            Assert.InRange(result.ItemResults[0].BeginTime, DateTime.Now.AddMinutes(-5), result.ItemResults[0].EndTime);
        }

        [Fact]
        public void DetectThroughTheGuardSite()
        {
            AssertItemResults(Detect(false));
        }

        [Fact]
        public void AsyncDetectThroughTheGuardSite()
        {
            AssertItemResults(Detect(true));
        }

        [Fact]
        public void DetectLocally()
        {
            // With _isCallAsyncLocal on, the results must match those of the two guard-site tests
            // exactly.
            GuardEnvironment.Set("_isCallAsyncLocal", "true");
            try
            {
                AssertItemResults(Detect(true));
            }
            finally
            {
                GuardEnvironment.Set("_isCallAsyncLocal", null);
            }
        }

        [Fact]
        public void RepairRunsTheRepairer()
        {
            var service = new GuardAppService();
            // A REPAIR of two items, with no isAsyn argument. The item-pass repairer must report
            // "repaired", and the item-fail one must fail.
            var start = service.Call(GuardEnvironment.Ctx, GuardEnvironment.Instruction("REPAIR", "item-pass,item-fail"));
            var state = GuardEnvironment.WaitCompleted(start.Handle);
            var result = service.GetRepairResult(GuardEnvironment.Ctx, state.DetectionResultId);
            Assert.Equal(new[] { "item-pass", "item-fail" }, result.ItemResults.Select(x => x.Id));
            Assert.True(result.ItemResults[0].IsSuccessed);
            Assert.Equal("repaired", result.ItemResults[0].Message);
            Assert.False(result.ItemResults[1].IsSuccessed);
        }

        [Fact]
        public void StopCallEndsRunningDetects()
        {
            var service = new GuardAppService();
            // The two-second sleep lets both calls reach item-slow, and the test relies on
            // item-slow still running when StopCall arrives. One call is async; the other is the
            // plain form.
            var asyn = service.Call(GuardEnvironment.Ctx, GuardEnvironment.Instruction("DETECT", "item-slow", true));
            var sync = service.Call(GuardEnvironment.Ctx, GuardEnvironment.Instruction("DETECT", "item-slow,item-pass"));
            Thread.Sleep(2000);
            Assert.True(service.StopCall(GuardEnvironment.Ctx, asyn.Handle).IsSuccessed);
            Assert.True(service.StopCall(GuardEnvironment.Ctx, sync.Handle).IsSuccessed);
            // The async call counts as final once any item carries the Chinese message asserted
            // here. The sync call is final once it has two results and the second has Code 3, the
            // same code the unknown id gets.
            AssertStopped(service, asyn.Handle, result => result.ItemResults.Any(x => x.Message == "检测已被取消。"));
            // The sync caller finishes the running item, then skips the rest.
            AssertStopped(service, sync.Handle, result => result.ItemResults.Count == 2 && result.ItemResults[1].Code == 3);
        }

        /// <summary>
        /// Polls at most 250 times at 100 ms, about 25 seconds, until the state is completed and
        /// the stored result passes isFinal. The result is looked up by the handle itself, not by
        /// DetectionResultId. A stopped call must end completed but not successful.
        /// </summary>
        private static void AssertStopped(GuardAppService service, string handle, Func<DetectionCallResult, bool> isFinal)
        {
            AsyncWorkerResult state = null;
            // The first pass sleeps before reading any state, since state starts null. The pattern
            // "is DetectionCallResult result" is false for null, so a result not yet stored keeps
            // the loop going.
            for (int i = 0; i < 250 && !(state != null && state.IsCompleted && service.GetDetectionResult(GuardEnvironment.Ctx, handle) is DetectionCallResult result && isFinal(result)); i++)
            {
                Thread.Sleep(100);
                state = service.GetCallResult(GuardEnvironment.Ctx, handle);
            }
            Assert.True(state.IsCompleted);
            Assert.False(state.IsSuccessed);
        }

        [Fact]
        public void CallsAreRefusedAtTheStartGates()
        {
            var service = new GuardAppService();
            // User 30001 is never granted in these tests, unlike 20001 and 20002, and the call is
            // expected to be refused with code 10002.
            var refused = service.Call(new Context() { DBId = "testdc", UserId = 30001 }, GuardEnvironment.Instruction("DETECT", "item-pass"));
            Assert.Equal(10002, refused.Code);
            // An empty item list and an empty operation are each refused, each with its own
            // message text.
            var empty = service.Call(GuardEnvironment.Ctx, GuardEnvironment.Instruction("DETECT", ""));
            Assert.False(empty.IsSuccessed);
            Assert.Equal("detetion parameter is invalid.", empty.Message);
            var noOpe = service.Call(GuardEnvironment.Ctx, GuardEnvironment.Instruction("", "item-pass"));
            Assert.Equal("the call parameter is invalid.", noOpe.Message);
        }

        [Fact]
        public void TooManyRunningCallsAreRefused()
        {
            // A separate user with its own grant, so only this test's calls count toward its
            // limit.
            var ctx = new Context() { DBId = "testdc", UserId = 20001 };
            GuardEnvironment.Grant(ctx.UserId);
            var service = new GuardAppService();
            AsyncWrokerStartResult result = null;
            // Starts up to 12 REPAIR calls without waiting for any of them. The loop stops at the
            // first refusal, which must carry code 10003, so the limit has to be reached within 12
            // calls.
            for (int i = 0; i < 12 && (result == null || result.IsSuccessed); i++)
            {
                result = service.Call(ctx, GuardEnvironment.Instruction("REPAIR", "item-pass"));
            }
            Assert.Equal(10003, result.Code);
        }

        [Fact]
        public void LocalCallsKeepTheUserCountAtZeroWhenDone()
        {
            var ctx = new Context() { DBId = "testdc", UserId = 20002 };
            GuardEnvironment.Grant(ctx.UserId);
            GuardEnvironment.Set("_isCallAsyncLocal", "true");
            // Each local call is waited for before the next one starts, so with counting on, the
            // user's count must be back to 0 after both calls.
            GuardEnvironment.Set("_isEnabledGuardUserWorkerCounter", "true");
            try
            {
                var service = new GuardAppService();
                for (int i = 0; i < 2; i++)
                {
                    var start = service.Call(ctx, GuardEnvironment.Instruction("REPAIR", "item-pass"));
                    Assert.True(WaitCompleted(service, ctx, start.Handle));
                }
                Assert.Equal(0, WorkerCounterHelper.GetCount(ctx));
            }
            finally
            {
                GuardEnvironment.Set("_isCallAsyncLocal", null);
                GuardEnvironment.Set("_isEnabledGuardUserWorkerCounter", null);
            }
        }

        [Fact]
        public void UserCounterCountsConcurrentCalls()
        {
            var ctx = new Context() { DBId = "counterdc", UserId = 20003 };
            var counter = new UserWorkerCounter();
            // 20000 parallel increments, and then as many decrements, must give exact totals, so
            // no update for one context may be lost under contention.
            Parallel.For(0, 20000, i => counter.Increment(ctx, "worker"));
            Assert.Equal(20000, counter.GetCount(ctx));
            Parallel.For(0, 20000, i => counter.Decrement(ctx, "worker"));
            Assert.Equal(0, counter.GetCount(ctx));
        }

        [Fact]
        public void BackgroundWorkEndsCleanly()
        {
            // A detection thread whose work throws is logged and leaves the pool.
            string packageId = Guid.NewGuid().ToString();
            // A fresh Guid keeps this PackageId apart from any other thread in the shared pool.
            // Polling stops once GetFirstThreadByPackageId gives null, after at most 50 tries at
            // 100 ms.
            KDGuardThreadCenter.KDGuardThreadPool.QueueThread(new KDInitThreadArgs() { PackageId = packageId, ThreadAction = () => { throw new InvalidOperationException("broken item"); } });
            for (int i = 0; i < 50 && KDGuardThreadCenter.KDGuardThreadPool.GetFirstThreadByPackageId(packageId) != null; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Null(KDGuardThreadCenter.KDGuardThreadPool.GetFirstThreadByPackageId(packageId));

            // A finished async worker reports its completion.
            var done = new BlockingCollection<WorkerResult>();
            // The work delegate does nothing, and done.Add is the completion callback. TryTake
            // waits up to 5 seconds for the result, which must be an AsyncResult marked complete.
            new AsyncWorker(w => { }, done.Add).Start();
            Assert.True(done.TryTake(out WorkerResult result, 5000));
            Assert.True(((AsyncResult)result).IsCompelete);
        }

        /// <summary>
        /// Polls with the caller's own context. The Sleep sits in the for-increment, so it runs
        /// only after a check that found the call unfinished; after about 10 seconds the method
        /// gives false.
        /// </summary>
        private static bool WaitCompleted(GuardAppService service, Context ctx, string handle)
        {
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                if (service.GetCallResult(ctx, handle).IsCompleted)
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void TestVailabledFollowsTheGuardSite()
        {
            // The default GuardSiteUrl reaches the running guard site, so the check passes. A URL
            // on a free port, where the test expects no site, must fail with this message. The
            // finally block restores the URL built from GuardEnvironment.SiteUrl.
            Assert.True(new GuardAppService().TestVailabled().IsSuccessed);
            GuardEnvironment.Set("GuardSiteUrl", "http://localhost:" + GuardEnvironment.FreePort() + "/K3CloudGuard/");
            try
            {
                var down = new GuardAppService().TestVailabled();
                Assert.False(down.IsSuccessed);
                Assert.Equal("the k3cloudguard site connected is failed.", down.Message);
            }
            finally
            {
                GuardEnvironment.Set("GuardSiteUrl", GuardEnvironment.SiteUrl + "K3CloudGuard/");
            }
        }

        [Fact]
        public void DetectCallLeavesADetectionLog()
        {
            var service = new GuardAppService();
            // The test polls for up to 15 seconds because the log entry can appear only after the
            // call's state reads completed. The entry is matched by WorkId equal to the handle.
            var start = service.Call(GuardEnvironment.Ctx, GuardEnvironment.Instruction("DETECT", "item-pass,item-fail"));
            GuardEnvironment.WaitCompleted(start.Handle);
            var cycleService = new GuardCycleService();
            for (int i = 0; i < 150 && !cycleService.GetAllDetectLog(GuardEnvironment.Ctx).Any(x => x.WorkId == start.Handle); i++)
            {
                Thread.Sleep(100);
            }
            // Single fails on zero or several matches, so the call must leave exactly one log
            // entry. ExecuteType and Result are expected as the text "1", and DetailLog as a path
            // under /K3GuardHtmlReport/.
            var log = cycleService.GetAllDetectLog(GuardEnvironment.Ctx).Single(x => x.WorkId == start.Handle);
            Assert.Equal("1", log.ExecuteType);
            Assert.Equal("1", log.Result);
            Assert.StartsWith("/K3GuardHtmlReport/", log.DetailLog);
        }
    }
}
