using System.Collections.Generic;

namespace BrimerelFisher.Xcalibur.AppLibrary
{
    /// <summary>
    /// One application of the library: an installed product, an app store catalogue entry or a
    /// home page item.
    /// </summary>
    public class AppLibInfo
    {
        private const string LegacyAlias = "Legacy";

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Tag { get; set; }

        public string IconPath { get; set; }

        public string ApplicationPath { get; set; }

        public string Alias { get; set; }

        public string ReleaseMain { get; set; }

        /// <summary>
        /// Gets the release shown after the display name; it follows ReleaseMain.
        /// </summary>
        public string DisplayReleaseMain => ReleaseMain;

        public string VersionIdentifier { get; set; }

        public bool IsChild { get; set; }

        public string ChildName { get; set; }

        public bool NeedUpgrade { get; set; }

        public bool IsShow { get; set; } = true;

        public List<AppExpanderItem> AppExpanderItemList { get; set; } = new List<AppExpanderItem>();

        internal SoftwareType.Category Category { get; set; }

        /// <summary>
        /// Gets or sets whether the entry was read from a product installed in the registry.
        /// </summary>
        internal bool IsInstalled { get; set; }

        public bool IsInstalledApp() => IsInstalled;

        public bool IsTngIcsw() => Category == SoftwareType.Category.TngIcsw;

        public bool IsLegacy() => Alias == LegacyAlias;

        public bool IsWebLink() => Category == SoftwareType.Category.WebLink;
    }
}
