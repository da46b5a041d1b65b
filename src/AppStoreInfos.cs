using System.Collections.Generic;

namespace BrimerelFisher.Xcalibur.AppLibrary
{
    /// <summary>
    /// The app store catalogue, as each of its .xml files holds it.
    /// </summary>
    public class AppStoreInfos
    {
        public List<AppStoreInfo> AppLibMenuList { get; set; } = new List<AppStoreInfo>();
    }
}
