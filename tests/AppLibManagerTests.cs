/*
 * Drives the app library manager end to end through a MEF container built from two assemblies,
 * against a registry that the constructor seeds. Each test starts the manager as the host does, by
 * calling InitCritical with a SystemModel, and then reads the manager from the same container. The
 * assertions pin the ids, names, order and flags that the manager derives from the seeded product
 * and device keys. xUnit creates a new instance for each test, so every test gets a new container
 * and a reseeded registry, and Dispose releases the container.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrimerelFisher.UXLibrary.Common.Logging;
using BrimerelFisher.Xcalibur.AppLibrary;
using BrimerelFisher.Xcalibur.AppLibrary.BaseInfo;
using BrimerelFisher.Xcalibur.Framework.Common;
using BrimerelFisher.Xcalibur.Service.Contract;
using BrimerelFisher.Xcalibur.Service.Contract.Application;
using Xunit;

namespace BrimerelFisher.Xcalibur.AppLibManager.Tests
{
    /// <summary>
    /// Each job through the manager as the host composes and starts it, on the default catalogue.
    /// </summary>
    public class AppLibManagerTests : IDisposable
    {
        /// <summary>
        /// Parts come only from these two assemblies, so every export a test resolves, including
        /// ISecurityCheckProvider and IEventBroker, must be found in one of them.
        /// </summary>
        private readonly CompositionContainer _container = new CompositionContainer(
            new AggregateCatalog(new AssemblyCatalog(typeof(AppLibManager).Assembly), new AssemblyCatalog(typeof(ConsoleLogger).Assembly)));
        /// <summary>
        /// A new model for each test, with auto-update false by default; the first InitNonCritical
        /// call in the auto-update test relies on that.
        /// </summary>
        private readonly SystemModel _model = new SystemModel();

        public AppLibManagerTests()
        {
            // Clears the keys left by the previous test before seeding. Test parallelization is
            // disabled, so no other test writes keys while this one runs.
            TestRegistry.Reset();
            // Seeds installed products, each with a path and a version, under both the plain and
            // the WOW6432Node roots. Every expected id and name below derives from this set.
            TestRegistry.Write(TestRegistry.Products + @"Xcalibur\4.5", "ApplicationPath", "/opt/xcalibur/programs/HomePage.exe", "Version", "4.5.474.0");
            TestRegistry.Write(TestRegistry.Products + @"FreeStyle\1.8", "ApplicationPath", "/opt/freestyle/FreeStyle.exe", "Version", "1.8.63.0");
            TestRegistry.Write(TestRegistry.Products + @"PeakExplorer\2.0", "ApplicationPath", "/opt/peakexplorer/PeakExplorer.exe", "Version", "2.0.5.0");
            TestRegistry.Write(TestRegistry.Wow64Products + @"HelixTune\3.0", "ApplicationPath", "/opt/helixtune/HelixTune.exe", "Version", "3.0.0.0");
            // Two releases of the same product sit under different roots. The tests expect the 1.4
            // path and name, so the later release must win across both roots.
            TestRegistry.Write(TestRegistry.Products + @"MethodPorter\1.3", "ApplicationPath", "/opt/methodporter13/MethodPorter.exe", "Version", "1.3.0.0");
            TestRegistry.Write(TestRegistry.Wow64Products + @"MethodPorter\1.4", "ApplicationPath", "/opt/methodporter/MethodPorter.exe", "Version", "1.4.0.0");
            // These device keys carry no values; only their existence is meant to count.
            TestRegistry.Write(TestRegistry.Devices + "Tribid");
            TestRegistry.Write(TestRegistry.Devices + "AcquireX");
        }

        /// <summary>
        /// The tests rely on this lookup returning the manager instance that InitCritical prepared
        /// in the same container.
        /// </summary>
        private IAppLibManager Manager => _container.GetExportedValue<IAppLibManager>();

        public void Dispose() => _container.Dispose();

        private IAppLibManager Start()
        {
            // The host's critical init runs before anything reads the manager's lists.
            _container.GetExportedValue<IApplicationInit>().InitCritical(_model);
            return Manager;
        }

        /// <summary>
        /// Library ids in display order; the first test pins this order exactly.
        /// </summary>
        private static string[] Ids(AppBaseInfo appBaseInfo) => appBaseInfo.AppLibBaseInfos.Select(x => x.Id).ToArray();

        [Fact]
        public void StartLoadsTngAppsThenHomeAppsThenLegacyAndOtherAppsThenWebLinks()
        {
            var appBaseInfo = Start().AppBaseInfo;

            // The ids are expected grouped in the order the test name gives. Assert.Equal compares
            // element by element, so a reordering fails as surely as a missing id.
            Assert.Equal(new[] {"35001", "34002", "7331", "32839", "32915", "32875", "35002", "7332", "32874"}, Ids(appBaseInfo));
            // Names are compared exactly, so the trailing space in the first name must match. The
            // second name carries the release number of the later install.
            Assert.Equal(new[] {"Peak Explorer ", "Method Porter 1.4"}, appBaseInfo.AppLibBaseInfos.Where(x => x.Id == "35001" || x.Id == "35002").Select(x => x.Name));
            // Web links are expected with 36002 before 36001.
            Assert.Equal(new[] {"36002", "36001"}, appBaseInfo.AppWebBaseInfos.Select(x => x.Id));
        }

        [Fact]
        public void StoreListMarksInstalledEntriesAndThoseThatNeedAnUpgrade()
        {
            // Maps each store entry to [Installed, Upgrade]. ToDictionary throws on a repeated id,
            // so the store list must hold each id once.
            var store = Start().AppStoreBaseInfos.ToDictionary(x => x.Id, x => new[] {x.Installed, x.Upgrade});

            Assert.Equal(new[] {true, true}, store["35001"]);
            Assert.Equal(new[] {true, false}, store["35002"]);
            Assert.Equal(new[] {false, false}, store["35003"]);
            Assert.Equal(new[] {false, false}, store["36001"]);
        }

        [Fact]
        public void GetAppInfoByAppIdFindsAppsExpanderItemsAndTheTuneOfTheInstrument()
        {
            var manager = Start();
            var lastRunData = new LastRunData();

            // The same LastRunData object is passed to every lookup and is expected back on the
            // returned info.
            var methodPorter = manager.GetAppInfoByAppId("35002", lastRunData);
            // 59485 is an expander item rather than a top-level app. Its info names its parent and
            // reports it as not installed.
            var lastAcquired = manager.GetAppInfoByAppId("59485", lastRunData);

            Assert.Equal(new object[] {"35002", "/opt/methodporter/MethodPorter.exe", "Method Porter", true, lastRunData},
                         new object[] {methodPorter.ApplicationId, methodPorter.ApplicationPath, methodPorter.DisplayName, methodPorter.IsInstalled, methodPorter.LastRunData});
            Assert.Equal(new object[] {"Last acquired raw file", "FreeStyle", false},
                         new object[] {lastAcquired.DisplayName, lastAcquired.ParentName, lastAcquired.IsInstalled});
            // The lookup also accepts a non-numeric key, here the one that resolves to the tune
            // app.
            Assert.Equal("Helix Tune", manager.GetAppInfoByAppId("MS Tune", lastRunData).DisplayName);
            // An unknown id yields null rather than an exception.
            Assert.Null(manager.GetAppInfoByAppId("99999", lastRunData));
        }

        [Fact]
        public void CustomTabHidesTheNamesGivenAndLeavesTheLibraryShown()
        {
            var manager = Start();

            // The blank entry and the partial name "Browser" must hide nothing beyond the one
            // library app and the one web link asserted below.
            var tab = manager.GetCustomAppBaseInfo(5, "Mine", new[] {"Quan Browser", "Browser", ""}.ToList(), new[] {"Application Notes", "Knowledge"}.ToList());

            Assert.Equal(new object[] {5, "Mine"}, new object[] {tab.Id, tab.Name});
            Assert.Equal(new[] {"32874"}, tab.AppLibBaseInfos.Where(x => !x.ShowIt).Select(x => x.Id));
            Assert.Equal(new[] {"36002"}, tab.AppWebBaseInfos.Where(x => !x.ShowIt).Select(x => x.Id));
            // Hiding entries in the custom tab must not reach the manager's own AppBaseInfo, which
            // stays fully shown.
            Assert.All(manager.AppBaseInfo.AppLibBaseInfos, x => Assert.True(x.ShowIt));
        }

        [Fact]
        public void GatesHeadChevronAddsCreateItemsToInstrumentAndSequenceSetup()
        {
            var manager = Start();

            manager.SetUpGatesHeadChevron();

            // Each app's expander items become "id name" strings, so the check covers the order,
            // the ids and the names.
            var items = manager.AppBaseInfo.AppLibBaseInfos.ToDictionary(x => x.Id, x => x.ExpandItems.Select(y => y.Id + " " + y.Name).ToArray());
            Assert.Equal(new[] {"32885 Last used method", "32886 Create method with GATES Head"}, items["7331"]);
            Assert.Equal(new[] {"32846 Create sequence with GATES Head"}, items["32839"]);
            // Items added by SetUpGatesHeadChevron are also found by GetAppInfoByAppId, under the
            // parent they were attached to.
            Assert.Equal("Instrument Setup", manager.GetAppInfoByAppId("32886", new LastRunData()).ParentName);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void AcquireXFollowsSequenceSetupUnlessItsPermissionIsForbidden(bool forbidden, bool shown)
        {
            // Casts to the stub so its sets can be filled. This works only while the container
            // resolves that concrete class.
            var security = (SecurityCheckProvider)_container.GetExportedValue<ISecurityCheckProvider>();
            // Trace of the two cases. With forbidden false, authorization is off, so the forbidden
            // id is ignored and 32840 shows right after 32839. With forbidden true, the checks are
            // on, and 32900 is both existing and forbidden, so the item is hidden.
            security.AuthorizationTurnedOn = forbidden;
            security.PermissionIds.Add(32900);
            security.ForbiddenIds.Add(32900);
            var manager = Start();

            manager.SetupAcquireXHomePageItems();

            var ids = Ids(manager.AppBaseInfo).ToList();
            Assert.Equal(shown, ids.Contains("32840"));
            // IndexOf returns -1 when the id is absent, so the hidden case also checks that 32840
            // appears nowhere in the list.
            Assert.Equal(shown ? ids.IndexOf("32839") + 1 : -1, ids.IndexOf("32840"));
        }

        [Fact]
        public void AppStoreDownloadedReloadsTheLibraryUntilDisposed()
        {
            var manager = Start();
            // This must be the broker the manager listens on, or the publish below would not reach
            // it.
            var eventBroker = _container.GetExportedValue<IEventBroker>();
            // A new install is written after start. 35003 can appear only if the event makes the
            // manager reread the registry.
            TestRegistry.Write(TestRegistry.Products + @"BatchReporter\1.0", "Version", "1.0.0.0");

            eventBroker.Publish(this, new AppStoreDownloadedEventArgs());

            Assert.True(manager.AppStoreChanged);
            Assert.Contains("35003", Ids(manager.AppBaseInfo));

            // After Dispose the manager must stop reacting. The flag stays false and the library
            // keeps its last contents, even though the registry is then emptied.
            manager.AppStoreChanged = false;
            ((IDisposable)manager).Dispose();
            TestRegistry.Reset();
            eventBroker.Publish(this, new AppStoreDownloadedEventArgs());

            Assert.False(manager.AppStoreChanged);
            Assert.Contains("35003", Ids(manager.AppBaseInfo));
        }

        [Fact]
        public async Task InitNonCriticalStartsTheAutoUpdateOnlyWhenEnabled()
        {
            // Console output is captured so the logger's lines from the background update can be
            // read back.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            string lines;
            try
            {
                var applicationInit = _container.GetExportedValue<IApplicationInit>();
                await applicationInit.InitNonCritical(_model);
                _model.ClientFeatures.EnableXAppStoreAutoUpdate = true;
                await applicationInit.InitNonCritical(_model);
                // Polls up to 100 times with a 100 ms delay, about 10 s in all, for the failure
                // line from the update running in the background. The loop stops early once the
                // line appears.
                for (var i = 0; i < 100 && !Written(output).Contains("Check internet failed"); i++)
                {
                    await Task.Delay(100);
                }

                lines = Written(output);
            }
            finally
            {
                // Restores the console even when an await throws, so later tests don't write into
                // this buffer.
                Console.SetOut(console);
            }

            Assert.Contains("XAppStoreAutoUpdate was disabled", lines);
            // The first call, with auto-update off, must log only the disabled message. Only the
            // second call begins a check, so exactly one begin line is expected.
            Assert.Equal(1, lines.Split('\n').Count(x => x.Contains("internet check begin")));
            Assert.Contains("Check internet failed", lines);
        }

        /// <summary>
        /// Console.SetOut synchronizes the writer on the console's own writer.
        /// </summary>
        private static string Written(StringWriter output)
        {
            // Reading under the same lock keeps ToString from racing a background write.
            lock (Console.Out)
            {
                return output.ToString();
            }
        }
    }
}
