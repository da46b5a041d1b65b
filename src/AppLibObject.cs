/*
 * Builds the list of installed applications from registry data checked against app store entries.
 * UpdateAll then keeps one entry per display name, the one with the latest version, marks entries
 * whose store version is newer as needing an upgrade, copies their store icon, and counts those
 * upgrades. Construction alone leaves the registry list untrimmed and unmarked, so UpdateAll must
 * follow it.
 */
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.UXLibrary.Common.Logging;
using BrimerelFisher.Xcalibur.AppLibrary;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    public class AppLibObject
    {
        private readonly List<AppStoreInfo> _appStoreInfos;
        private readonly ILogger _logger;
        public AppLibObject(List<AppStoreInfo> appStoreInfos, ILogger logger)
        {
            _appStoreInfos = appStoreInfos;
            _logger = logger;
            // The registry reader gets the store entries and its ProductCollection becomes
            // AppLibInfos. The store list is kept for the matching that UpdateAll does later.
            var registryData = new RegistryData(_logger);
            registryData.Read(appStoreInfos);
            AppLibInfos = registryData.ProductCollection;
        }

        public AppLibInfos AppLibInfos { get; }

        public void UpdateAll()
        {
            // Order matters: Update removes repeated display names first, so CreateImages and
            // SetUpgradeCount see each application once and one name cannot be counted twice in
            // UpgradeCount.
            Update();
            CreateImages(_appStoreInfos);
            SetUpgradeCount(_appStoreInfos);
        }

        private void CreateImages(List<AppStoreInfo> appStoreInfoList)
        {
            if (AppLibInfos?.AppLibInfoList == null || AppLibInfos.AppLibInfoList.Count < 1)
            {
                return;
            }

            foreach (var appInfo in AppLibInfos.AppLibInfoList)
            {
                // Matching is by exact DisplayName; an entry with no store counterpart keeps its
                // NeedUpgrade and IconPath unchanged.
                var appStoreInfo = appStoreInfoList.FirstOrDefault(x => x.DisplayName.Equals(appInfo.DisplayName));
                if (appStoreInfo != null)
                {
                    var comparer = new VersionComparer();
                    var result = comparer.Compare(appStoreInfo.VersionIdentifier, appInfo.VersionIdentifier);
                    // A positive result from comparing the store version against the installed one
                    // marks the entry as needing an upgrade.
                    appInfo.NeedUpgrade = result > 0;

                    appInfo.IconPath = appStoreInfo.IconPath;
                }
            }
        }

        private void SetUpgradeCount(List<AppStoreInfo> appStoreInfos)
        {
            // Only store entries with both a Description and a DisplayName count. For example, two
            // entries marked NeedUpgrade where just one has such a store entry with the same name
            // give UpgradeCount 1.
            var appStoreFamilies = appStoreInfos.FindAll(x => !string.IsNullOrEmpty(x.Description) && !string.IsNullOrEmpty(x.DisplayName));

            var upgradeSoftware = AppLibInfos.AppLibInfoList.FindAll(x => x.NeedUpgrade);

            AppLibInfos.UpgradeCount = upgradeSoftware.Select(upgrade => appStoreFamilies.FirstOrDefault(x => x.DisplayName.Equals(upgrade.DisplayName))).Count(appStoreInfo => appStoreInfo != null);
        }

        private void Update()
        {
            if (AppLibInfos?.AppLibInfoList == null || AppLibInfos.AppLibInfoList.Count < 1)
            {
                return;
            }

            var appLibInfoList = new List<AppLibInfo>();
            foreach (var appInfo in AppLibInfos.AppLibInfoList)
            {
                // An entry is taken once per display name. A child entry is taken only if some
                // entry names it as its ChildName.
                if (appLibInfoList.Find(x => x.DisplayName.Equals(appInfo.DisplayName)) == null &&
                    (!appInfo.IsChild || AppLibInfos.AppLibInfoList.Any(x => !string.IsNullOrEmpty(x.ChildName) && x.ChildName.Equals(appInfo.Name))))
                {
                    // sameNameInfos contains appInfo itself. When a name occurs more than once,
                    // the latest version wins: versions "1.2.0" and "2.0.1" give index 1, so the
                    // second entry is kept.
                    var sameNameInfos = AppLibInfos.AppLibInfoList.FindAll(x => x.DisplayName.Equals(appInfo.DisplayName));
                    int index = 0;
                    if (sameNameInfos.Count >= 1)
                    {
                        if (sameNameInfos.Count > 1)
                        {
                            index = sameNameInfos.Select(x => x.VersionIdentifier)
                                                 .ToList().LatestVersionIndex();
                        }
                       
                        appLibInfoList.Add(sameNameInfos[index]);
                    }
                }
            }

            // The old list object is emptied before the property is pointed at the rebuilt list.
            AppLibInfos.AppLibInfoList.Clear();
            AppLibInfos.AppLibInfoList = appLibInfoList;
        }
    }
}
