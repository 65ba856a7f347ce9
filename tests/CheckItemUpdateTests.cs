/*
 * Xunit tests of the check-item update. For each test the constructor starts a GuardianServer on a
 * free localhost port, serving items.json, TestDetectors.dll and a version file from a data folder
 * of its own. It then points GuardCloudServiceUrl, the shared secret, the page size and
 * GuardCheckItemPath at that server and folder. An update must write CheckItem.txt and the DLL
 * under the test's check-item folder and record the server's version, after which DETECT must run
 * the new items. Dispose disposes the server, points GuardCheckItemPath back at the shared
 * checkitems folder and reloads the items for other test classes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Guardian;
using Kingdee.BOS.JSON;
using Xunit;

namespace Kingdee.BOS.App.Guard.Tests
{
    /// <summary>
    /// The check-item update against the Guardian stand-in, each test on a check-item folder of its own.
    /// </summary>
    public class CheckItemUpdateTests : IDisposable
    {
        /// <summary>
        /// Given to the server and set as BAS_GUARDCLOUDSERVICESECRET. If the client is given
        /// another value, the component sign check fails, as ComponentWithAWrongSignIsNotWritten
        /// shows.
        /// </summary>
        private const string Secret = "guard-test-secret";

        /// <summary>
        /// A fresh Guid per instance keeps each test's server data and check-item folder apart, so
        /// files left by one test cannot satisfy another's checks.
        /// </summary>
        private readonly string _serverData = Path.Combine(GuardEnvironment.Root, "guardian_" + Guid.NewGuid().ToString("N"));

        private readonly string _checkItems = Path.Combine(GuardEnvironment.Root, "update_" + Guid.NewGuid().ToString("N"));

        private readonly GuardianServer _server;

        private readonly GuardCheckItemService _service = new GuardCheckItemService();

        public CheckItemUpdateTests()
        {
            GuardEnvironment.Start();
            Directory.CreateDirectory(Path.Combine(_serverData, "files"));
            File.Copy(Path.Combine(GuardEnvironment.DataFolder, "guardian", "items.json"), Path.Combine(_serverData, "items.json"));
            File.Copy(Path.Combine(GuardEnvironment.DataFolder, "plugins", "TestDetectors.dll"), Path.Combine(_serverData, "files", "TestDetectors.dll"));
            // Before any update, the total version and item-new's version are both 1;
            // OnlyANewerVersionDownloadsAgain later raises both to 2.
            WriteVersions("1", "1");
            string prefix = "http://localhost:" + GuardEnvironment.FreePort() + "/";
            _server = new GuardianServer(prefix, _serverData, Secret);
            _server.Start();
            GuardEnvironment.Set("GuardCloudServiceUrl", prefix);
            GuardEnvironment.Set("BAS_GUARDCLOUDSERVICESECRET", Secret);
            // With a page size of 2 and three items on the server, fetching all items takes more
            // than one page.
            GuardEnvironment.Set("GuardMaxLoadCount", "2");
            GuardEnvironment.Set("GuardCheckItemPath", _checkItems);
        }

        public void Dispose()
        {
            _server.Dispose();
            GuardEnvironment.Set("GuardCheckItemPath", Path.Combine(GuardEnvironment.Root, "checkitems"));
            new DetectionItemInfoService().Load();
        }

        /// <summary>
        /// Where the update must put the downloaded component: CheckItemPath\DLLPath under this
        /// test's check-item folder.
        /// </summary>
        private string LiveDll
        {
            get { return Path.Combine(_checkItems, "CheckItemPath", "DLLPath", "TestDetectors.dll"); }
        }

        /// <summary>
        /// Writes the version file the server serves: TotalVerNo and one version for each of the
        /// three new items. Only item-new's version is a parameter.
        /// </summary>
        private void WriteVersions(string total, string itemVersion)
        {
            File.WriteAllText(Path.Combine(_serverData, "CheckItemVerInfo.json"),
                "{\"TotalVerNo\":\"" + total + "\",\"checkItemVerNos\":[{\"id\":\"item-new\",\"checkItemVersionNo\":\"" + itemVersion + "\"},"
                + "{\"id\":\"item-new-fail\",\"checkItemVersionNo\":\"1\"},{\"id\":\"item-new-throw\",\"checkItemVersionNo\":\"1\"}]}");
        }

        [Fact]
        public void StartUpdateFillsTheCheckItemFolderAndReloads()
        {
            var app = new GuardAppService();
            // STARTUPDATE with an empty item list runs the whole update as a background call, so
            // the test waits on its handle.
            var start = app.Call(GuardEnvironment.Ctx, GuardEnvironment.Instruction("STARTUPDATE", ""));
            var state = GuardEnvironment.WaitCompleted(start.Handle);
            Assert.True(state.IsSuccessed, state.Message);
            // CheckItem.txt holds a JSON array with one entry per downloaded item, three here.
            Assert.Equal(3, JSONArray.Parse(File.ReadAllText(Path.Combine(_checkItems, "CheckItemPath", "CheckItem.txt"))).Count);
            // The recorded version becomes the server's TotalVerNo, "1"; before any update it
            // reads "0.0".
            Assert.Equal("1", _service.GetCurtCheckItemVerInfo(GuardEnvironment.Ctx).Result);
            Assert.True(File.Exists(LiveDll));

            // item-new is only on the server, so a DETECT of it succeeding shows that the
            // downloaded DLL was loaded. Its single result must have status 1, as item-pass has in
            // CallTests.
            var detect = app.Call(GuardEnvironment.Ctx, GuardEnvironment.Instruction("DETECT", "item-new"));
            GuardEnvironment.WaitCompleted(detect.Handle);
            Assert.Equal(1, app.GetDetectionResult(GuardEnvironment.Ctx, detect.Handle).ItemResults.Single().Status);
        }

        [Fact]
        public void OnlyANewerVersionDownloadsAgain()
        {
            Assert.True(_service.InnerUpdateCheckItemInfo(GuardEnvironment.Ctx).IsSuccessed);
            // The DLL is deleted after the first update. A second update at the same version must
            // not download again, so the file stays missing and the message says no update is
            // needed.
            File.Delete(LiveDll);
            var same = _service.InnerUpdateCheckItemInfo(GuardEnvironment.Ctx);
            Assert.Equal("The Version Is UnNeed Update", same.Message);
            Assert.False(File.Exists(LiveDll));
            // Raising the total version to 2 makes the next update download again and record "2".
            WriteVersions("2", "2");
            Assert.True(_service.InnerUpdateCheckItemInfo(GuardEnvironment.Ctx).IsSuccessed);
            Assert.True(File.Exists(LiveDll));
            Assert.Equal("2", _service.GetCurtCheckItemVerInfo(GuardEnvironment.Ctx).Result);
        }

        [Fact]
        public void ComponentWithAWrongSignIsNotWritten()
        {
            // Client and server now use different secrets, so the component must be refused: the
            // update fails, no DLL is written, and the version stays "0.0".
            GuardEnvironment.Set("BAS_GUARDCLOUDSERVICESECRET", "another-secret");
            try
            {
                var update = _service.InnerUpdateCheckItemInfo(GuardEnvironment.Ctx);
                Assert.False(update.IsSuccessed);
                Assert.False(File.Exists(LiveDll));
                Assert.Equal("0.0", _service.GetCurtCheckItemVerInfo(GuardEnvironment.Ctx).Result);
            }
            finally
            {
                GuardEnvironment.Set("BAS_GUARDCLOUDSERVICESECRET", Secret);
            }
        }

        [Fact]
        public void ServiceCallsAnswerFromTheCloudService()
        {
            var ctx = GuardEnvironment.Ctx;
            // "demo" is the product id the service must report; it is passed back to the version
            // and item calls below.
            Assert.Equal("demo", _service.GetProuductInfoId(ctx));
            Assert.Equal("0.0", _service.GetCurtCheckItemVerInfo(ctx).Result);
            var token = _service.GetToken(ctx);
            Assert.True(token.IsSuccessed, token.Message);
            string version = _service.GetSiteVersion(ctx);
            Assert.False(string.IsNullOrEmpty(version));
            // Every call after GetToken passes token.Result.token. GetCheckItemVerInfo must return
            // the version file's TotalVerNo, "1".
            Assert.NotEmpty(_service.GetBuildVersionList(ctx, token.Result.token).Result);
            Assert.Equal("1", _service.GetCheckItemVerInfo(ctx, token.Result.token, version, "demo").Result.TotalVerNo);
            var items = _service.GetItems(ctx, token.Result.token, version, "demo");
            Assert.Equal(new[] { "item-new", "item-new-fail", "item-new-throw" }, items.Result.Select(x => x.id));
            // The first component id of the first item fetches TestDetectors.dll, so the stream's
            // length must equal the size of the server's copy.
            var file = _service.GetDownLoadFile(ctx, token.Result.token, items.Result[0].componentInfos[0].componentInfoId);
            Assert.Equal(new FileInfo(Path.Combine(_serverData, "files", "TestDetectors.dll")).Length, file.Result.FileStream.Length);
            // GetCheckItemPath gives the DLLPath folder under the test's check-item folder, and
            // GetCurtCheckItemInfo gives "" before any update.
            Assert.Equal(Path.Combine(_checkItems, "CheckItemPath", "DLLPath"), _service.GetCheckItemPath(ctx).Result);
            Assert.Equal("", _service.GetCurtCheckItemInfo(ctx).Result);

            // A page size that is not above 0 keeps the default of 30.
            GuardEnvironment.Set("GuardMaxLoadCount", "0");
            int count = 0;
            // The paged fetch runs on a background thread joined with a 10-second limit, so a
            // fetch that never ends fails the test instead of hanging the run.
            var paging = new Thread(() => count = _service.GetItems(ctx, token.Result.token, version, "demo").Result.Count) { IsBackground = true };
            paging.Start();
            Assert.True(paging.Join(10000));
            Assert.Equal(3, count);
        }

        [Fact]
        public void RefusedCallsReportFailure()
        {
            var ctx = GuardEnvironment.Ctx;
            // An empty token is refused with the Chinese message asserted here; a token the server
            // does not know gives "guardianToken is not valid".
            Assert.Equal("guardianToken不能为空", _service.GetBuildVersionList(ctx, "").Message);
            var badVersions = _service.GetBuildVersionList(ctx, "not-a-token");
            Assert.False(badVersions.IsSuccessed);
            Assert.Equal("guardianToken is not valid", badVersions.Message);
            var badToken = _service.GetItems(ctx, "not-a-token", "1", "demo");
            Assert.False(badToken.IsSuccessed);
            Assert.False(string.IsNullOrEmpty(badToken.Message));
            // A free port with no server behind it must make both the listing and GetToken report
            // failure rather than throw.
            GuardEnvironment.Set("GuardCloudServiceUrl", "http://localhost:" + GuardEnvironment.FreePort() + "/");
            Assert.False(_service.GetBuildVersionList(ctx, "any-token").IsSuccessed);
            Assert.False(_service.GetToken(ctx).IsSuccessed);

            // A service that answers with an empty body.
            string prefix = "http://localhost:" + GuardEnvironment.FreePort() + "/";
            // The listener answers a single request by closing the response with no body; the
            // service must then report "Result is null".
            using (var empty = new HttpListener())
            {
                empty.Prefixes.Add(prefix);
                empty.Start();
                empty.BeginGetContext(ar => empty.EndGetContext(ar).Response.Close(), null);
                GuardEnvironment.Set("GuardCloudServiceUrl", prefix);
                var noBody = _service.GetBuildVersionList(ctx, "any-token");
                Assert.False(noBody.IsSuccessed);
                Assert.Equal("Result is null", noBody.Message);
            }
        }
    }
}
