/*
 * Builds the home-page app list held in HomeAppInfos. The constructor seeds a two-entry store list
 * and hands it to _registryData.Read. It then takes ProductCollection as the source collection,
 * and when that collection exists it adds the entry GetXcaliburPath looks up (with the registry
 * home page path or a fixed fallback) if none is present in any letter case. Load then appends
 * fixed entries whose program paths come from that source entry. SetUpGatesHeadChevron and
 * SetupAcquireXHomePageItems find entries by tag and label, so they act on Load's entries only
 * when called after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using BrimerelFisher.UXLibrary.Common.Logging;
using BrimerelFisher.Xcalibur.AppLibrary;
using BrimerelFisher.Xcalibur.Localization;
using BrimerelFisher.Xcalibur.Service.Contract;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    public class AppHomeObject : IAppObject
    {
        /// <summary>
        /// Permission id passed to all three checks in ShowAutoMsIcon.
        /// </summary>
        private const uint AutoMsOperatorUserAllowedId = 32900;
        /// <summary>
        /// Tag and label are checked together when later methods look up the instrument entry; an
        /// entry with this tag but another DisplayName is left alone.
        /// </summary>
        private const string InstrumentSetupId = "7331";
        private const string InstrumentSetupLabel = "Instrument Setup";
        private const string SequenceSetupId = "32839";
        private const string SequenceSetupLabel = "Sequence Setup";
        /// <summary>
        /// Source collection from the registry data; GetXcaliburPath and NewQualitativeBrowser
        /// search it by Name.
        /// </summary>
        private readonly AppLibInfos _appHomeSource;
        private readonly ISecurityCheckProvider _securityCheckProvider;
        private readonly IRegistryData _registryData;
        /// <summary>
        /// Filled by InitializeAppHomeStore before the constructor passes it to _registryData.Read,
        /// so that call must stay after the initialization.
        /// </summary>
        private List<AppStoreInfo> _appStoreInfos;
        private readonly ILogger _logger;

        public AppHomeObject(ISecurityCheckProvider securityCheckProvider, IRegistryData registryData, ILogger logger)
        {
            _logger = logger;
            _securityCheckProvider = securityCheckProvider;
            _registryData = registryData;
            InitializeAppHomeStore();
            // Starts empty; nothing is in it until Load runs.
            HomeAppInfos = new AppLibInfos { AppLibInfoList = new List<AppLibInfo>() };

            _registryData.Read(_appStoreInfos);

            _appHomeSource = _registryData.ProductCollection;
            string homePagePath = _registryData.GetHomePageAppPath();
            if (string.IsNullOrEmpty(homePagePath))
            {
                homePagePath = "C:\\Xcalibur\\system\\programs\\HomePage.exe";
            }
            if (_appHomeSource != null)
            {
                // Lowercasing Name makes the match ignore case, so an entry spelled with capitals
                // counts and none is added; the added entry is what later gives GetXcaliburPath
                // its directory.
                var xcaliburEntry = _appHomeSource.AppLibInfoList.FirstOrDefault(x => x.Name.ToLower() == "xcalibur");
                if (xcaliburEntry == null)
                    _appHomeSource.AppLibInfoList.Add(new AppLibInfo { Name = "Xcalibur", ApplicationPath = homePagePath });

            }
        }

        public AppLibInfos HomeAppInfos { get; }

        /// <summary>
        /// Builds a new entry on every read. Its path comes from a source entry whose Name matches
        /// exactly, case included, unlike the lowercased lookup in the constructor. With no such
        /// entry the path is null, and each expander label becomes an empty quoted pair followed by
        /// the quoted {0}.
        /// </summary>
        private AppLibInfo NewQualitativeBrowser
        {
            get
            {
                var freeStyleLib = _appHomeSource.AppLibInfoList.FirstOrDefault(x => x.Name == "FreeStyle");
                var freeStylePath = freeStyleLib?.ApplicationPath;
                // Label shape is the quoted path followed directly by a quoted {0} placeholder;
                // for example C:\A\App.exe gives "C:\A\App.exe""{0}".
                var freeStylePathLabel = "\"" + freeStylePath + "\"\"{0}\"";
                var items = new List<AppExpanderItem>
                {
                    new AppExpanderItem {Id = "59485", Name = "Last acquired raw file", ApplicationPath = freeStylePathLabel},
                    new AppExpanderItem {Id = "59486", Name = "Sequence in progress", ApplicationPath = freeStylePathLabel},
                    new AppExpanderItem {Id = "59487", Name = "Last sequence completed", ApplicationPath = freeStylePathLabel}
                };

                return new AppLibInfo
                {
                    Tag = "32915",
                    DisplayName = "FreeStyle",
                    IconPath = "img/freeStyle.png",
                    Name = "FreeStyle",
                    ApplicationPath = freeStylePath,
                    AppExpanderItemList = items,
                };
            }
        }

        /// <summary>
        /// Appends in a fixed order: instrument setup, LC Direct Control when installed and
        /// resolvable, sequence setup, processing setup, the entry from NewQualitativeBrowser, Quan
        /// Browser, then Library Browser. SetupAcquireXHomePageItems relies on this order to place
        /// its entry. Each call appends again; nothing is cleared first.
        /// </summary>
        public void Load(int numberOfAvailableUpgrades = 0)
        {
            // Resolved once and reused for the instrument, processing and quan program paths.
            var xcaliburPath = GetXcaliburPath();

            HomeAppInfos.AppLibInfoList.Add(GetInstrumentSetup(xcaliburPath));

            if (_registryData.IsLcDirectControlInstalled())
            {
                var lcDirectControl = GetLcDirectControl();
                // Null only when the combined registry path is empty.
                if (lcDirectControl != null)
                {
                    HomeAppInfos.AppLibInfoList.Add(lcDirectControl);
                }
            }

            // Sequence setup carries no ApplicationPath; later methods find it by tag and label.
            HomeAppInfos.AppLibInfoList.Add(new AppLibInfo { Tag = SequenceSetupId, DisplayName = SequenceSetupLabel, IconPath = "img/sequenceSetup.png", AppExpanderItemList = new List<AppExpanderItem>() });

            string procSetupPath = Path.Combine(xcaliburPath, "ProcSetup.exe");
            HomeAppInfos.AppLibInfoList.Add(new AppLibInfo { Tag = "7332", DisplayName = "Processing Setup", IconPath = "img/processingSetup.png", ApplicationPath = procSetupPath, Alias = "Legacy", AppExpanderItemList = new List<AppExpanderItem>() });

            // newer version of Qualitative browser
            HomeAppInfos.AppLibInfoList.Add(NewQualitativeBrowser);

            string quanBrowserPath = Path.Combine(xcaliburPath, "QuanBrowser.exe");
            string quanBrowserPathLabel = "\"" + quanBrowserPath + "\"\"{0}\"";
            var quanItems = new List<AppExpanderItem>
            {
                new AppExpanderItem {Id = "32884", Name = "Last sequence completed", ApplicationPath = quanBrowserPathLabel},
            };

            // Quant Browser (legacy version)
            HomeAppInfos.AppLibInfoList.Add(new AppLibInfo
            {
                Tag = "32874",
                DisplayName = "Quan Browser",
                IconPath = "img/quanBrowser.png",
                ApplicationPath = quanBrowserPath,
                Alias = "Legacy",
                AppExpanderItemList = quanItems
            });

            var libBrowser = new AppLibInfo
            {
                Tag = "32875",
                DisplayName = "Library Browser",
                IconPath = "img/libraryBrowser.png",
                ApplicationPath = new PathProvider(new PathInfo
                {
                    RegApplicationPath = string.Empty,
                    RegInstallationPath = string.Empty,
                    StoreApplicationPath = "C:\\Program Files (x86)\\NISTMS\\MSSEARCH\\nistms.exe",
                    Market = string.Empty
                }, string.Empty, string.Empty, _logger).ValidatedApplicationPath,
                Alias = "Legacy",
                AppExpanderItemList = new List<AppExpanderItem>()
            };

            // When the first candidate does not validate, a second entry with the same tag is
            // built from the other candidate and added without checking its validated path, so
            // exactly one Library Browser entry is added per call.
            if (!string.IsNullOrEmpty(libBrowser.ApplicationPath))
            {
                HomeAppInfos.AppLibInfoList.Add(libBrowser);
            }
            else
            {
                HomeAppInfos.AppLibInfoList.Add(new AppLibInfo
                {
                    Tag = "32875",
                    DisplayName = "Library Browser",
                    IconPath = "img/libraryBrowser.png",
                    ApplicationPath = new PathProvider(new PathInfo
                    {
                        RegApplicationPath = string.Empty,
                        RegInstallationPath = string.Empty,
                        StoreApplicationPath = "C:\\NISTDEMO\\MSSEARCH\\nistms$.exe",
                        Market = string.Empty
                    }, string.Empty, string.Empty, _logger).ValidatedApplicationPath,
                    Alias = "Legacy",
                    AppExpanderItemList = new List<AppExpanderItem>()
                });
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when authorization is off, or when the
        /// permission id exists and is neither forbidden nor disabled; a null provider hides the
        /// icon.
        /// </summary>
        private static bool ShowAutoMsIcon(ISecurityCheckProvider securityCheckProvider)
        {
            if (securityCheckProvider == null)
            {
                return false;
            }

            return !securityCheckProvider.IsAuthorizationTurnedOn() || securityCheckProvider.IsPermissionIdExist(AutoMsOperatorUserAllowedId) && !securityCheckProvider.IsForbidden(AutoMsOperatorUserAllowedId) && !securityCheckProvider.IsControlDisabled(AutoMsOperatorUserAllowedId);
        }

        /// <summary>
        /// Path.Combine returns the second part alone when it is rooted. An executable value of
        /// C:\D\Run.exe ignores the install folder, while Run.exe with folder C:\D gives
        /// C:\D\Run.exe. IsShow false adds the entry hidden.
        /// </summary>
        private AppLibInfo GetLcDirectControl()
        {
            var path = GetLcDirectControlPath();
            var lcDirectControlApp = GetLcDirectControlExePath();
            // Path.Combine throws if either registry value holds characters not allowed in a path.
            // With both values empty it returns empty, and there is no program to add.
            var applicationPath = Path.Combine(path, lcDirectControlApp);
            if (!string.IsNullOrEmpty(applicationPath))
            {
                return new AppLibInfo { Tag = "340003", DisplayName = "LC Direct Control", IconPath = "img/lcQuan.png", ApplicationPath = applicationPath, AppExpanderItemList = new List<AppExpanderItem>(), IsShow = false };
            }
            return null;
        }

        /// <summary>
        /// A missing key, a missing value or any exception while reading yields an empty string,
        /// never null; the key path names the 32-bit registry view explicitly.
        /// </summary>
        private string GetLcDirectControlPath()
        {
            string path = string.Empty;

            try
            {
                using (var rootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Brimerel\ALVIRIO Xcalibur"))
                {
                    if (rootKey != null)
                    {
                        path = rootKey.GetValue("InstallFolder")?.ToString() ?? string.Empty;
                    }
                }
            }
            catch
            {
                path = string.Empty;
            }

            return path;
        }

        /// <summary>
        /// Same empty-string rule as GetLcDirectControlPath, reading a different key and value.
        /// </summary>
        private string GetLcDirectControlExePath()
        {
            var exePath = string.Empty;
            try
            {
                using (var appKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Daltelix\Xcalibur\Devices\AlvirioXcalibur"))
                {
                    if (appKey != null)
                    {
                        exePath = appKey.GetValue("DirectControlApp")?.ToString() ?? string.Empty;
                    }
                }
            }
            catch
            {
                exePath = string.Empty;
            }
            return exePath;
        }

        /// <summary>
        /// Adds one expander item to the instrument entry and one to the sequence entry, each only
        /// when tag and label both match, so it does nothing before Load; calling it again adds
        /// another item each time.
        /// </summary>
        public void SetUpGatesHeadChevron()
        {
            var instrumentSetupPathLabel = "\"" + Path.Combine(GetXcaliburPath(), "InstSetup.exe") + "\"\"{0}\"";
            var instrumentSetupItem = HomeAppInfos.AppLibInfoList.FirstOrDefault(x => x.Tag.Equals(InstrumentSetupId));
            if (instrumentSetupItem != null && instrumentSetupItem.DisplayName.Equals(InstrumentSetupLabel))
            {
                instrumentSetupItem.AppExpanderItemList.Add(new AppExpanderItem { Id = "32886", Name = "Create method with " + DialogStrings.GhCardDisplayName, ApplicationPath = instrumentSetupPathLabel });
            }
            var sequenceSetupItem = HomeAppInfos.AppLibInfoList.FirstOrDefault(x => x.Tag.Equals(SequenceSetupId));
            if (sequenceSetupItem != null && sequenceSetupItem.DisplayName.Equals(SequenceSetupLabel))
            {
                // This item carries a plain name instead of a quoted program label.
                sequenceSetupItem.AppExpanderItemList.Add(new AppExpanderItem { Id = "32846", Name = "Create sequence with " + DialogStrings.GhCardDisplayName, ApplicationPath = "EasyCardSequence" });
            }
        }

        /// <summary>
        /// Acts only when the driver is reported installed and ShowAutoMsIcon allows it. The new
        /// entry goes right after sequence setup: after Load without LC Direct Control, sequence
        /// setup sits at index 1, so the new entry takes index 2, ahead of processing setup. If
        /// sequence setup is not found, the new entry goes at the end.
        /// </summary>
        public void SetupAcquireXHomePageItems()
        {
            if (_registryData.IsAcquireXDriverInstalled() && ShowAutoMsIcon(_securityCheckProvider))
            {
                var sequenceSetupIndex = -1;
                var sequenceSetupItem = HomeAppInfos.AppLibInfoList.FirstOrDefault(x => x.Tag.Equals(SequenceSetupId));
                if (sequenceSetupItem != null && sequenceSetupItem.DisplayName.Equals(SequenceSetupLabel))
                {
                    sequenceSetupIndex = HomeAppInfos.AppLibInfoList.IndexOf(sequenceSetupItem);
                }
                // Neither the entry nor its expander items carry an ApplicationPath.
                var msAcquisition = new AppLibInfo
                {
                    Tag = "32840",
                    DisplayName = "AcquireX",
                    IconPath = "img/AcquireX.png",
                    AppExpanderItemList = new List<AppExpanderItem>
                    {
                        new AppExpanderItem {Id = "32841", Name = "Last accessed experiment"},
                        new AppExpanderItem {Id = "32842", Name = "Open experiment"}
                    }
                };
                if (sequenceSetupIndex >= 0)
                {
                    HomeAppInfos.AppLibInfoList.Insert(sequenceSetupIndex + 1, msAcquisition);
                }
                else
                {
                    HomeAppInfos.AppLibInfoList.Add(msAcquisition);
                }
            }
        }

        private AppLibInfo GetInstrumentSetup(string xcaliburPath)
        {
            var instrumentSetupPath = Path.Combine(xcaliburPath, "InstSetup.exe");
            var instrumentSetupPathLabel = "\"" + instrumentSetupPath + "\"\"{0}\"";
            var instrumentSetupChildren = new List<AppExpanderItem>
            {
                new AppExpanderItem {Id = "32885", Name = "Last used method", ApplicationPath = instrumentSetupPathLabel},
            };

            return new AppLibInfo
            {
                Tag = InstrumentSetupId,
                DisplayName = InstrumentSetupLabel,
                IconPath = "img/instrumentSetup.png",
                ApplicationPath = instrumentSetupPath,
                AppExpanderItemList = instrumentSetupChildren
            };
        }

        /// <summary>
        /// Prefers the directory of the source entry's ApplicationPath, so C:\A\App.exe yields
        /// C:\A. Path.GetDirectoryName returns null for a null path, so a missing entry or path
        /// falls back to the registry home page path as read, and then to
        /// GlobalSettings.XcaliburPath.
        /// </summary>
        private string GetXcaliburPath()
        {
            var xcalibur = _appHomeSource.AppLibInfoList.FirstOrDefault(x => x.Name.ToLower() == "xcalibur");
            string xcaliburPath = _registryData.GetHomePageAppPath();
            if (string.IsNullOrEmpty(xcaliburPath))
            {
                xcaliburPath = GlobalSettings.XcaliburPath;
            }

            string appAssemblyPath = Path.GetDirectoryName(xcalibur?.ApplicationPath);

            return string.IsNullOrEmpty(appAssemblyPath) ? xcaliburPath : appAssemblyPath;
        }

        /// <summary>
        /// The second store entry shares its tag and icon with the entry NewQualitativeBrowser
        /// builds; the first carries only a type and a name.
        /// </summary>
        private void InitializeAppHomeStore()
        {
            _appStoreInfos = new List<AppStoreInfo>
            {
                new AppStoreInfo {Type = "1", Name = "Xcalibur"},
                new AppStoreInfo {Type = "1", Tag = "32915", Name = "FreeStyle",DisplayName = "FreeStyle", IconPath = "img/freeStyle.png", AppExpanderItemList = new List<AppExpanderItem>()},
            };
        }
    }
}
