namespace BrimerelFisher.Xcalibur.AppLibrary
{
    /// <summary>
    /// The places where an application may be found: the registry's, then the app store's.
    /// </summary>
    public class PathInfo
    {
        public string RegApplicationPath { get; set; }

        public string RegInstallationPath { get; set; }

        public string StoreApplicationPath { get; set; }

        public string Market { get; set; }
    }
}
