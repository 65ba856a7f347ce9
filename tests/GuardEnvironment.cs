/*
 * Builds one guard installation shared by every test in the run, with test parallelization turned
 * off for the assembly. The static constructor points the guard's settings at a new temp folder
 * and picks a loopback port. It then starts the site host with GuardCallService, grants the
 * context user a permission row, and copies the check-item list and test plug-in into the
 * check-item folder. Start then launches the guard app once; Instruction and WaitCompleted build
 * call instructions and poll their results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.ServiceFacade;
using Kingdee.BOS.WebSite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kingdee.BOS.App.Guard.Tests
{
    /// <summary>
    /// One guard installation for the whole test run: its settings, database, check-item folder with
    /// the test plug-in, the guard pool, and the sites' call service on a localhost port.
    /// </summary>
    public static class GuardEnvironment
    {
        /// <summary>
        /// Each run gets a new folder name, so the File.Copy calls below never meet files from an
        /// earlier run.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "guardtests_" + Guid.NewGuid().ToString("N"));

        public static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        /// <summary>
        /// This user id is the one the cycle tests use as notifier and pass to Grant.
        /// </summary>
        public static readonly Context Ctx = new Context() { DBId = "testdc", UserId = 16394, DataCenterName = "Test DC" };

        public static readonly string SiteUrl;

        private static readonly object _lock = new object();

        private static bool _started;

        static GuardEnvironment()
        {
            Environment.SetEnvironmentVariable("APP_POOL_ID", "K3CloudGuard");
            Set("GuardDbFile", Path.Combine(Root, "guard.db"));
            Set("GuardCheckItemPath", Path.Combine(Root, "checkitems"));
            Set("_guardCallerProgressSetTimeSeconds", "1");
            // Both site URLs share this one port; the host serves the K3CloudGuard and K3Cloud
            // prefixes on it.
            int port = FreePort();
            SiteUrl = "http://localhost:" + port + "/";
            Set("GuardSiteUrl", SiteUrl + "K3CloudGuard/");
            Set("GuardK3CloudSiteUrl", SiteUrl + "K3Cloud/");
            var site = new SiteHost(SiteUrl + "K3CloudGuard/", SiteUrl + "K3Cloud/");
            site.Register(new GuardCallService());
            site.Start();
            Grant(Ctx.UserId);
            string live = Path.Combine(Root, "checkitems", "CheckItemPath");
            Directory.CreateDirectory(Path.Combine(live, "DLLPath"));
            File.Copy(Path.Combine(DataFolder, "CheckItem.txt"), Path.Combine(live, "CheckItem.txt"));
            File.Copy(Path.Combine(DataFolder, "plugins", "TestDetectors.dll"), Path.Combine(live, "DLLPath", "TestDetectors.dll"));
        }

        public static string CheckItemFolder
        {
            get { return Path.Combine(Root, "checkitems", "CheckItemPath"); }
        }

        public static void Set(string key, string value)
        {
            KDConfiguration.Current.AppSettings[key] = value;
        }

        /// <summary>Starts the guard app once, as the guard site's pool does.</summary>
        public static void Start()
        {
            // The lock and flag make GuardAppService.Start run only once, even though every test
            // constructor calls Start.
            lock (_lock)
            {
                if (!_started)
                {
                    new GuardAppService().Start();
                    _started = true;
                }
            }
        }

        public static void Grant(long userId)
        {
            DBUtils.Execute(Ctx, "INSERT INTO T_SEC_FUNCPERMISSION (FUSERID, FOBJECTTYPEID, FPERMISSIONITEMID) VALUES (@FUSERID, @FOBJECTTYPEID, @FPERMISSIONITEMID)",
                new List<SqlParam>()
                {
                    new SqlParam("@FUSERID", KDDbType.Int64, userId),
                    new SqlParam("@FOBJECTTYPEID", KDDbType.String, "CS_GUARDCLOUDSERVICE"),
                    new SqlParam("@FPERMISSIONITEMID", KDDbType.String, "633aaa93a88a9d"),
                });
        }

        public static CallInstruction Instruction(string ope, string ids, bool isAsyn = false)
        {
            // The ids string becomes the single "ids" parameter; calls are synchronous unless
            // isAsyn is set.
            return new CallInstruction() { Ope = ope, IsAsyn = isAsyn, Paras = new Dictionary<string, string>() { { "ids", ids } } };
        }

        /// <summary>Polls GetCallResult until the call is completed.</summary>
        public static AsyncWorkerResult WaitCompleted(string handle, int seconds = 40)
        {
            var service = new GuardAppService();
            var watch = Stopwatch.StartNew();
            AsyncWorkerResult result;
            // Polls every 200 ms; once the given seconds have elapsed it returns the last result
            // even if it is not completed, so callers must check IsCompleted.
            while (!(result = service.GetCallResult(Ctx, handle)).IsCompleted && watch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(200);
            }
            return result;
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port; the listener is stopped at once so
            // the site host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
