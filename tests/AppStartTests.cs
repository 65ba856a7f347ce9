/*
 * Xunit tests of GuardAppService start-up. Starting is expected to copy the TestDetectors plug-in
 * into the runtime folder, register it in DetectionAssemblyProvider's container and fill the
 * cached detection items. The provider, the item cache and the settings changed through
 * GuardEnvironment.Set are shared between tests, so every test that changes one of them sets it
 * back in a finally block. Tests that empty or swap the cache reload it, or restore the saved
 * provider, so the four expected items stay in place for the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Kingdee.BOS.App.Guard.AssemblyExtend;
using Kingdee.BOS.Guard.Contracts;
using Xunit;

namespace Kingdee.BOS.App.Guard.Tests
{
    public class AppStartTests
    {
        /// <summary>
        /// Folder the plug-in copies are expected in: DLLPath\private under the check-item folder,
        /// next to the DLLPath folder that holds the plug-ins themselves.
        /// </summary>
        private static string RuntimeFolder
        {
            get { return Path.Combine(GuardEnvironment.CheckItemFolder, "DLLPath", "private"); }
        }

        /// <summary>
        /// Reads through ServiceFactory's service, so it sees the same cache that a new
        /// DetectionItemInfoService changes with Clear and Load.
        /// </summary>
        private static int CachedItemCount
        {
            get { return ServiceFactory.GetDetectionItemInfoService().GetAllDetectionItemInfos().Count; }
        }

        [Fact]
        public void StartOnGuardPoolLoadsPluginsAndItems()
        {
            new GuardAppService().Start();
            // The runtime copy carries a mark after the plug-in name, so the file is matched by
            // its "TestDetectors." prefix and .dll ending, not by its full name.
            Assert.Contains(Directory.GetFiles(RuntimeFolder), f => Path.GetFileName(f).StartsWith("TestDetectors.") && f.EndsWith(".dll"));
            // The container is asked by the bare assembly name, without the mark of the runtime
            // copy.
            Assert.NotNull(DetectionAssemblyProvider.Current.GetAssemblyContainer().GetAssembly("TestDetectors"));
            var ids = ServiceFactory.GetDetectionItemInfoService().GetAllDetectionItemInfos().Select(x => x.Id);
            // Assert.Equal on sequences also compares order, so the four items must come back in
            // exactly this order.
            Assert.Equal(new[] { "item-pass", "item-fail", "item-throw", "item-slow" }, ids);
        }

        [Fact]
        public void AsyncStartLoadsItemsInTheBackground()
        {
            // In async mode Start may return before the items are loaded, so the cache is cleared
            // first and then polled rather than read once.
            GuardEnvironment.Set("_guardAppHandler", "async");
            try
            {
                new DetectionItemInfoService().Clear();
                new GuardAppService().Start();
                // Polls at most 100 times at 100 ms, about 10 seconds, and stops as soon as any
                // item is cached.
                for (int i = 0; i < 100 && CachedItemCount == 0; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(4, CachedItemCount);
            }
            finally
            {
                GuardEnvironment.Set("_guardAppHandler", null);
            }
        }

        [Fact]
        public void ReloadPicksUpAnAddedPlugin()
        {
            GuardEnvironment.Start();
            // Extra.dll is a byte-for-byte copy of TestDetectors.dll put straight into the DLLPath
            // plug-in folder, so only the file name is new.
            File.Copy(Path.Combine(GuardEnvironment.DataFolder, "plugins", "TestDetectors.dll"), Path.Combine(GuardEnvironment.CheckItemFolder, "DLLPath", "Extra.dll"), true);
            // The assertion follows at once, so the reload has to register Extra before it
            // returns.
            new GuardAppService().ReloadAssebmly();
            Assert.NotNull(DetectionAssemblyProvider.Current.GetAssemblyContainer().GetAssembly("Extra"));
        }

        [Fact]
        public void AnotherPoolLoadsNoPlugins()
        {
            // Saved so the finally block can put the provider with the loaded plug-ins back for
            // later tests.
            var loaded = DetectionAssemblyProvider.Current;
            GuardEnvironment.Set("_guardWebSiteAppPoolName", "OtherPool");
            try
            {
                // An empty provider is installed first; if Start on another pool replaced it, the
                // type check would fail.
                DetectionAssemblyProvider.SetDetectionAssemblyProvider(new DetectionAssemblyEmptyProvider());
                new GuardAppService().Start();
                Assert.IsType<DetectionAssemblyEmptyProvider>(DetectionAssemblyProvider.Current);
            }
            finally
            {
                GuardEnvironment.Set("_guardWebSiteAppPoolName", null);
                DetectionAssemblyProvider.SetDetectionAssemblyProvider(loaded);
            }
        }

        [Fact]
        public void DisabledGuardStartsNothing()
        {
            // With the guard disabled, Start must leave the cleared cache empty. The finally block
            // reloads the cache because other tests count four items.
            GuardEnvironment.Set("_isEnabledGurad", "false");
            try
            {
                new DetectionItemInfoService().Clear();
                new GuardAppService().Start();
                Assert.Equal(0, CachedItemCount);
            }
            finally
            {
                GuardEnvironment.Set("_isEnabledGurad", null);
                new DetectionItemInfoService().Load();
            }
        }

        [Fact]
        public void TestRepositoryHoldsTheTwoDemoItems()
        {
            // With _guardIsTest set, Load must give exactly the two demo items below, in this
            // order, in place of the plug-in items.
            GuardEnvironment.Set("_guardIsTest", "true");
            try
            {
                new DetectionItemInfoService().Load();
                var items = ServiceFactory.GetDetectionItemInfoService().GetAllDetectionItemInfos();
                Assert.Equal(new[] { "testItemdId", "testItemdId2" }, items.Select(x => x.Id));
                // Data is keyed by field name; the second item's "id" entry repeats its Id.
                Assert.Equal("testItemdId2", items[1].Data["id"]);
                Assert.Equal("Demo symptom description", items[1].Data["symptomDesc"]);
            }
            finally
            {
                GuardEnvironment.Set("_guardIsTest", null);
                new DetectionItemInfoService().Load();
            }
        }
    }
}
