using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BrimerelFisher.Xcalibur.AppLibrary;
using BrimerelFisher.Xcalibur.AppLibrary.BaseInfo;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    /// <summary>
    /// The app store catalogue: every .xml file of the data folder.
    /// </summary>
    public class AppStoreObject : IAppObject
    {
        public AppStoreInfos AppStoreInfos { get; } = new AppStoreInfos();

        /// <summary>
        /// Gets the catalogue entries as the store page shows them.
        /// </summary>
        public IEnumerable<AppStoreBaseInfo> AppStoreBaseInfos =>
            AppStoreInfos.AppLibMenuList.Select(x => new AppStoreBaseInfo
            {
                Name = x.DisplayName,
                Id = x.Tag,
                Image = x.IconPath,
                Description = x.Description,
                Installed = x.IsInstalledApp(),
                Upgrade = x.NeedUpgrade
            }).ToList();

        public void Load(int numberOfAvailableUpgrades = 0)
        {
            var serializer = new XmlSerializer(typeof(AppStoreInfos));
            foreach (var file in Directory.GetFiles(DataDirectoryLocator.GetDataFolderPath(), "*.xml").OrderBy(x => x))
            {
                using (var stream = File.OpenRead(file))
                {
                    AppStoreInfos.AppLibMenuList.AddRange(((AppStoreInfos)serializer.Deserialize(stream)).AppLibMenuList);
                }
            }
        }

        /// <summary>
        /// Marks each entry installed, and needing an upgrade, as the installed application of the
        /// same display name is.
        /// </summary>
        public void Update(AppLibInfos appLibInfos)
        {
            foreach (var appStoreInfo in AppStoreInfos.AppLibMenuList)
            {
                var installed = appLibInfos.AppLibInfoList.FirstOrDefault(x => x.IsInstalledApp() && x.DisplayName == appStoreInfo.DisplayName);
                appStoreInfo.IsInstalled = installed != null;
                appStoreInfo.NeedUpgrade = installed?.NeedUpgrade ?? false;
            }
        }
    }
}
