/*
 * Tests RegistryData directly against the file registry, with a ConsoleLogger and no container.
 * The first test seeds several releases per product and reads the catalogue twice. It checks which
 * release is kept, that the second read adds no duplicates, and that the web-link entry joins the
 * products without any key. The second test flips each flag and path by writing the keys they
 * read. The constructor empties the registry, so each test starts with no keys.
 */
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.UXLibrary.Common.Logging;
using BrimerelFisher.Xcalibur.AppLibrary;
using Xunit;

namespace BrimerelFisher.Xcalibur.AppLibManager.Tests
{
    public class RegistryDataTests
    {
        /// <summary>
        /// xUnit constructs the class once for each test, so every test gets a new instance.
        /// </summary>
        private readonly RegistryData _registryData = new RegistryData(new ConsoleLogger());

        public RegistryDataTests()
        {
            TestRegistry.Reset();
        }

        [Fact]
        public void ReadTakesTheLatestReleaseOfEachCatalogueProductOnceAndAddsTheWebLinks()
        {
            TestRegistry.Write(TestRegistry.Products + @"FreeStyle\1.7", "ApplicationPath", "/opt/fs17/FreeStyle.exe", "Version", "1.7.12.0");
            TestRegistry.Write(TestRegistry.Products + @"FreeStyle\1.8", "ApplicationPath", "/opt/fs18/FreeStyle.exe", "Version", "1.8.63.0");
            TestRegistry.Write(TestRegistry.Products + @"FreeStyle\1.8\SP1", "Version", "1.8.70.0");
            TestRegistry.Write(TestRegistry.Products + @"PeakExplorer\2.0", "Version", "2.0.5.0");
            // The same release is written under both roots, and it must appear only once.
            TestRegistry.Write(TestRegistry.Wow64Products + @"PeakExplorer\2.0", "Version", "2.0.5.0");
            // A catalogue product whose releases are bare numbers. It is expected to be left out
            // of the products, as are the unlisted key and the entry with no key.
            TestRegistry.Write(TestRegistry.Products + @"Broken\2", "Version", "2");
            TestRegistry.Write(TestRegistry.Products + @"Broken\3", "Version", "3");
            TestRegistry.Write(TestRegistry.Products + @"Unlisted\1.0", "Version", "1.0");
            // Entries of types 1 and 2 are matched to keys by Name. The type 3 entry is a web link
            // and is expected even though it has no key.
            var catalogue = new List<AppStoreInfo>
            {
                new AppStoreInfo {Type = "1", Name = "FreeStyle", DisplayName = "FreeStyle", Tag = "32915"},
                new AppStoreInfo {Type = "2", Name = "PeakExplorer", DisplayName = "Peak Explorer", Tag = "35001"},
                new AppStoreInfo {Type = "1", Name = "Broken", DisplayName = "Broken", Tag = "1"},
                new AppStoreInfo {Type = "1", Name = "NotInstalled", DisplayName = "Not Installed", Tag = "2"},
                new AppStoreInfo {Type = "3", Name = "Notes", DisplayName = "Notes", Tag = "36002"}
            };

            _registryData.Read(catalogue);
            // The second read must not add entries; the exact name list below checks this.
            _registryData.Read(catalogue);

            var products = _registryData.ProductCollection.AppLibInfoList;
            // The names are sorted before the comparison, so this checks membership and count, not
            // order.
            Assert.Equal(new[] {"FreeStyle", "Notes", "PeakExplorer"}, products.Select(x => x.Name).OrderBy(x => x));
            var freeStyle = products.Single(x => x.Name == "FreeStyle");
            Assert.Equal(new object[] {"1.8", "1.8.70.0", "/opt/fs18/FreeStyle.exe", true, false},
                         new object[] {freeStyle.ReleaseMain, freeStyle.VersionIdentifier, freeStyle.ApplicationPath, freeStyle.IsInstalledApp(), freeStyle.IsTngIcsw()});
            Assert.True(products.Single(x => x.Name == "PeakExplorer").IsTngIcsw());
            // The web link is expected last in the list, after the installed products.
            Assert.True(products.Last().IsWebLink());
            Assert.False(products.Last().IsInstalledApp());
        }

        [Fact]
        public void FlagsAndPathsAnswerFromTheirKeys()
        {
            Assert.False(_registryData.IsAcquireXDriverInstalled() || _registryData.IsLcDirectControlInstalled() || _registryData.IsTribidInstalled() ||
                         _registryData.IsExplorisInstalled() || _registryData.IsTsqInstalled());
            // With no keys, every flag is false and every path is an empty string.
            Assert.Equal(new[] {"", "", "", ""}, Paths());

            // A value that is present but empty does not count as installed.
            TestRegistry.Write(TestRegistry.Devices + "AlvirioXcalibur", "DirectControlApp", "");
            Assert.False(_registryData.IsLcDirectControlInstalled());

            // GetXcaliburPath is expected to return the folder of this ApplicationPath.
            TestRegistry.Write(TestRegistry.Products + @"Xcalibur\4.5", "ApplicationPath", "/opt/xcalibur/programs/HomePage.exe");
            TestRegistry.Write(TestRegistry.Devices + "AlvirioXcalibur", "DirectControlApp", "LcDirectControl.exe");
            TestRegistry.Write(TestRegistry.Devices + "Gateshead", "InstrumentsHelpPath", "/help/instruments.chm", "ConsumablesHelpPath", "/help/consumables.chm");
            foreach (var device in new[] {"AcquireX", "Tribid", "Exploris", "TSQ"})
            {
                // Device keys with no values; their existence alone is expected to set the flags.
                TestRegistry.Write(TestRegistry.Devices + device);
            }

            Assert.True(_registryData.IsAcquireXDriverInstalled() && _registryData.IsLcDirectControlInstalled() && _registryData.IsTribidInstalled() &&
                        _registryData.IsExplorisInstalled() && _registryData.IsTsqInstalled());
            Assert.Equal(new[] {"/opt/xcalibur/programs/HomePage.exe", "/opt/xcalibur/programs", "/help/instruments.chm", "/help/consumables.chm"}, Paths());
        }

        private string[] Paths() => new[]
        {
            _registryData.GetHomePageAppPath(), _registryData.GetXcaliburPath(),
            _registryData.GetGatesheadInstrumentsHelpPath(), _registryData.GetGatesheadConsumablesHelpPath()
        };
    }
}
