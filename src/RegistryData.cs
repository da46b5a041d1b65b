/*
 * Finds which catalogued products are installed by walking the product keys under HKLM: Read(list)
 * replaces ProductCollection, reads the SOFTWARE\Brimerel key then the WOW6432Node key, and
 * appends the catalogue's web links. For each product key whose name matches a catalogue entry,
 * the latest release key is picked and an installed node is built from it and the entry. The
 * node's version is raised to the newest release node, and the node is added unless the same name
 * and version were already read. Failures are logged through LogException and end only the current
 * product or query; device queries then give false or empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using BrimerelFisher.UXLibrary.Common.Logging;
using BrimerelFisher.Xcalibur.AppLibrary;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    /// <summary>
    /// Reads the installed products from HKLM\SOFTWARE\Brimerel\&lt;product&gt;\&lt;release&gt; in the
    /// 64-bit and the WOW6432Node views, and the instruments and drivers from the Xcalibur device keys.
    /// Registry key names are matched ignoring case.
    /// </summary>
    [Export(typeof(IRegistryData))]
    public class RegistryData : IRegistryData
    {
        private const string ProductsKey = "SOFTWARE\\Brimerel";
        private const string Wow64ProductsKey = "SOFTWARE\\WOW6432Node\\Brimerel";
        /// <summary>
        /// Ends in a backslash so ReadDevice can append a device name directly.
        /// </summary>
        private const string DevicesKey = "SOFTWARE\\WOW6432Node\\Daltelix\\Xcalibur\\Devices\\";
        private const string XcaliburProductName = "Xcalibur";
        private const string GatesheadDevice = "Gateshead";
        private const string ApplicationPathValue = "ApplicationPath";
        private const string VersionValue = "Version";
        private readonly ILogger _logger;

        [ImportingConstructor]
        public RegistryData(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Starts empty and is replaced, not cleared, by each Read(list), so a reference taken
        /// earlier keeps the previous list.
        /// </summary>
        public AppLibInfos ProductCollection { get; private set; } = new AppLibInfos();

        /// <summary>
        /// Gets the folder of the Xcalibur home page program, or empty.
        /// </summary>
        public string GetXcaliburPath()
        {
            var homePageAppPath = GetHomePageAppPath();
            // For example an ApplicationPath of C:\Apps\Home.exe gives C:\Apps; an empty path
            // gives empty without calling GetDirectoryName.
            return string.IsNullOrEmpty(homePageAppPath) ? string.Empty : Path.GetDirectoryName(homePageAppPath);
        }

        /// <summary>
        /// Gets the ApplicationPath of the latest Xcalibur release, or empty.
        /// </summary>
        public string GetHomePageAppPath()
        {
            // The try wraps both keys, so an exception while reading the first ends the search and
            // the WOW6432Node key is not tried.
            try
            {
                foreach (var softwareString in new[] {ProductsKey, Wow64ProductsKey}.Select(x => x + "\\" + XcaliburProductName))
                {
                    using (var subkey = Registry.LocalMachine.OpenSubKey(softwareString))
                    {
                        if (subkey == null)
                        {
                            continue;
                        }

                        GetReleaseIdentifier(subkey, softwareString, out _, out var versionKey);
                        // using accepts a null versionKey and then disposes nothing.
                        using (versionKey)
                        {
                            var path = versionKey?.GetValue(ApplicationPathValue)?.ToString();
                            // An empty or missing value falls through to the next key.
                            if (!string.IsNullOrEmpty(path))
                            {
                                return path;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a new ProductCollection: one node for each installed product that a catalogue
        /// entry names, then the catalogue's web links.
        /// </summary>
        public void Read(List<AppStoreInfo> appStoreInfoList)
        {
            ProductCollection = new AppLibInfos();
            Read(ProductsKey, appStoreInfoList);
            // The SOFTWARE\Brimerel key is read first, so when both keys hold a product with the
            // same name and version, the node from that key is the one kept.
            Read(Wow64ProductsKey, appStoreInfoList);
            // Web links are appended last and are the catalogue's own AppStoreInfo objects, not
            // copies.
            ProductCollection.AppLibInfoList.AddRange(appStoreInfoList.Where(x => x.IsWebLink()));
        }

        /// <summary>
        /// productVersionKey must not be null, since its value is read unconditionally;
        /// productRegistryKey is consulted only when the release key has no ApplicationPath.
        /// </summary>
        public AppLibInfo CreateProductInfoNode(string nodeType, string productName, RegistryKey productRegistryKey, RegistryKey productVersionKey, string buildVersion, string versionString, AppStoreInfo appStoreInfo)
        {
            // The expander list is copied into a new list holding the same item objects, so adding
            // to one list does not change the catalogue entry's.
            return new AppLibInfo
            {
                Name = productName,
                DisplayName = appStoreInfo.DisplayName,
                Tag = appStoreInfo.Tag,
                IconPath = appStoreInfo.IconPath,
                ApplicationPath = (productVersionKey.GetValue(ApplicationPathValue) ?? productRegistryKey.GetValue(ApplicationPathValue))?.ToString() ?? string.Empty,
                ReleaseMain = versionString,
                VersionIdentifier = buildVersion,
                IsChild = appStoreInfo.IsChild,
                ChildName = appStoreInfo.ChildName,
                AppExpanderItemList = new List<AppExpanderItem>(appStoreInfo.AppExpanderItemList),
                Category = SoftwareType.GetCategory(nodeType),
                IsInstalled = true
            };
        }

        /// <summary>
        /// Picks the latest release key of a product; empty, with a null version key, when it has none.
        /// </summary>
        public string GetReleaseIdentifier(RegistryKey subkey, string softwareString, out RegistryKey productRegistryKey, out RegistryKey versionKey)
        {
            // productRegistryKey is the caller's subkey object itself, so it stays usable only
            // while the caller's using on subkey lasts.
            productRegistryKey = subkey;
            versionKey = null;
            var releases = subkey.GetSubKeyNames();
            if (releases.Length == 0)
            {
                // With no release subkeys the version key stays null, and the callers here skip
                // the product or key.
                return string.Empty;
            }

            var releaseIdentifier = releases[releases.LatestVersionIndex()];
            // The release key is opened by its full path from HKLM as a separate handle, which the
            // caller must dispose; it is null if the key cannot be found.
            versionKey = Registry.LocalMachine.OpenSubKey(softwareString + "\\" + releaseIdentifier);
            return releaseIdentifier;
        }

        public string GetSoftwareString(string regTopKeyString, int index, string[] productNames, out string productName, out RegistryKey subkey)
        {
            productName = productNames[index];
            var softwareString = regTopKeyString + "\\" + productName;
            subkey = Registry.LocalMachine.OpenSubKey(softwareString);
            return softwareString;
        }

        public AppLibInfo ReadApplicationNode(string type, string productName, string buildVersion, string versionString, RegistryKey productRegistryKey, RegistryKey productVersionKey, AppStoreInfo appStoreInfo)
        {
            var appLibInfo = CreateProductInfoNode(type, productName, productRegistryKey, productVersionKey, buildVersion, versionString, appStoreInfo);
            _logger?.LogInformation($"{productName} {versionString} ({buildVersion}) read from {productVersionKey.Name}");
            return appLibInfo;
        }

        public void ReadReleaseNode(string productName, ReleaseInfo productDetail, RegistryKey minorVersionKey)
        {
            // A node without a Version value gives null, which VersionComparer orders like 0.
            productDetail.Version = minorVersionKey.GetValue(VersionValue)?.ToString();
        }

        /// <summary>
        /// The release nodes are the subkeys of a release; the newest Version of the release and its
        /// nodes becomes the node's VersionIdentifier.
        /// </summary>
        public void ReadReleaseNodes(string productName, string softwareString, string releaseIdentifier, RegistryKey versionKey, AppLibInfo appLibInfo)
        {
            // The release key's own Version takes part, so the result is never older than it.
            var versions = new List<string> {appLibInfo.VersionIdentifier};
            foreach (var nodeName in versionKey.GetSubKeyNames())
            {
                using (var minorVersionKey = Registry.LocalMachine.OpenSubKey(softwareString + "\\" + releaseIdentifier + "\\" + nodeName))
                {
                    var releaseInfo = new ReleaseInfo();
                    ReadReleaseNode(productName, releaseInfo, minorVersionKey);
                    versions.Add(releaseInfo.Version);
                }
            }

            // Versions are compared part by part as numbers, not as text: with 3.1.20 and nodes
            // 3.1.5 and 3.1.112 the result is 3.1.112, where text order would give 3.1.5. OrderBy
            // is stable, so among equal versions such as 3.1 and 3.1.0, Last returns the one added
            // last.
            appLibInfo.VersionIdentifier = versions.OrderBy(x => x, new VersionComparer()).Last();
        }

        /// <summary>
        /// True when the collection holds the same product and version, as read from the other view.
        /// </summary>
        public bool ProductNodeAlreadyExist(AppLibInfo appLibInfo)
        {
            // Names match ignoring case, but versions must be equal strings, so 1.0 and 1.0.0
            // count as different and both are kept.
            return ProductCollection.AppLibInfoList.Any(x => string.Equals(x.Name, appLibInfo.Name, StringComparison.OrdinalIgnoreCase) &&
                                                             x.VersionIdentifier == appLibInfo.VersionIdentifier);
        }

        public void Read(string regTopKeyString, List<AppStoreInfo> appStoreInfoList)
        {
            string[] productNames;
            using (var topKey = Registry.LocalMachine.OpenSubKey(regTopKeyString))
            {
                // A missing top key yields no names, so that key adds nothing.
                productNames = topKey?.GetSubKeyNames() ?? new string[0];
            }

            for (var index = 0; index < productNames.Length; index++)
            {
                // Each product has its own try, so one that throws is logged and the loop goes on
                // with the next.
                try
                {
                    var softwareString = GetSoftwareString(regTopKeyString, index, productNames, out var productName, out var subkey);
                    using (subkey)
                    {
                        // Web links are excluded here because Read(list) adds them separately;
                        // with duplicate names the first catalogue entry wins.
                        var appStoreInfo = appStoreInfoList.FirstOrDefault(x => !x.IsWebLink() && string.Equals(x.Name, productName, StringComparison.OrdinalIgnoreCase));
                        if (appStoreInfo == null || subkey == null)
                        {
                            continue;
                        }

                        var releaseIdentifier = GetReleaseIdentifier(subkey, softwareString, out var productRegistryKey, out var versionKey);
                        using (versionKey)
                        {
                            if (versionKey != null)
                            {
                                // The catalogue's Name is passed, so the node's Name takes the
                                // catalogue's casing; the release key's Version value becomes the
                                // build version and its key name becomes ReleaseMain.
                                ReadProductNode(appStoreInfo.Name, softwareString, releaseIdentifier, appStoreInfo.Category,
                                                versionKey.GetValue(VersionValue)?.ToString(), productRegistryKey, versionKey, appStoreInfo);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
            }
        }

        public void LogException(Exception ex)
        {
            // With no logger the exception is dropped silently.
            _logger?.LogError(ex);
        }

        public void ReadProductNode(string productName, string softwareString, string releaseIdentifier, SoftwareType.Category productCategory, string latestBuildNumber, RegistryKey productRegistryKey, RegistryKey versionKey, AppStoreInfo appStoreInfo)
        {
            // The category goes out as its number and comes back through GetCategory, for example
            // Application as "1".
            var nodeType = ((int)productCategory).ToString(CultureInfo.InvariantCulture);
            var appLibInfo = ReadApplicationNode(nodeType, productName, latestBuildNumber, releaseIdentifier, productRegistryKey, versionKey, appStoreInfo);
            ReadReleaseNodes(productName, softwareString, releaseIdentifier, versionKey, appLibInfo);
            if (!ProductNodeAlreadyExist(appLibInfo))
            {
                ProductCollection.AppLibInfoList.Add(appLibInfo);
            }
        }

        public bool IsAcquireXDriverInstalled() => DeviceExists("AcquireX");

        /// <summary>
        /// True when the AlvirioXcalibur device names its direct control program.
        /// </summary>
        public bool IsLcDirectControlInstalled() => !string.IsNullOrEmpty(ReadDeviceValue("AlvirioXcalibur", "DirectControlApp"));

        public bool IsTribidInstalled() => DeviceExists("Tribid");

        public bool IsExplorisInstalled() => DeviceExists("Exploris");

        public bool IsTsqInstalled() => DeviceExists("TSQ");

        public string GetGatesheadInstrumentsHelpPath() => ReadDeviceValue(GatesheadDevice, "InstrumentsHelpPath");

        public string GetGatesheadConsumablesHelpPath() => ReadDeviceValue(GatesheadDevice, "ConsumablesHelpPath");

        /// <summary>
        /// A missing device key counts as not installed, the same as a read that throws.
        /// </summary>
        private bool DeviceExists(string device) => ReadDevice(device, key => key != null, false);

        /// <summary>
        /// A missing key or value gives empty.
        /// </summary>
        private string ReadDeviceValue(string device, string valueName) =>
            ReadDevice(device, key => key?.GetValue(valueName)?.ToString() ?? string.Empty, string.Empty);

        private T ReadDevice<T>(string device, Func<RegistryKey, T> read, T onError)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(DevicesKey + device))
                {
                    // read runs inside the using, so it must not keep the key, which is disposed
                    // on return.
                    return read(key);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
                // A failure gives the same answer as a missing device, after it is logged.
                return onError;
            }
        }
    }
}
