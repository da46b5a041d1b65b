namespace BrimerelFisher.Xcalibur.AppLibrary.BaseInfo
{
    /// <summary>
    /// One app store catalogue entry as the store page shows it.
    /// </summary>
    public class AppStoreBaseInfo
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public string Image { get; set; }

        public string Description { get; set; }

        public bool Installed { get; set; }

        public bool Upgrade { get; set; }
    }
}
