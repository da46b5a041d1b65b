using System.Globalization;

namespace BrimerelFisher.Xcalibur.AppLibrary
{
    /// <summary>
    /// One entry of the app store catalogue.
    /// </summary>
    public class AppStoreInfo : AppLibInfo
    {
        /// <summary>
        /// Gets or sets the number of the entry's <see cref="SoftwareType.Category"/>.
        /// </summary>
        public string Type
        {
            get => ((int)Category).ToString(CultureInfo.InvariantCulture);
            set => Category = SoftwareType.GetCategory(value);
        }

        public string Description { get; set; }
    }
}
