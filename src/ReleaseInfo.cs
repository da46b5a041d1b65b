namespace BrimerelFisher.Xcalibur.AppLibrary
{
    /// <summary>
    /// A release node: an update installed on top of a product's release.
    /// </summary>
    public class ReleaseInfo
    {
        public string Version { get; set; }
    }
}
