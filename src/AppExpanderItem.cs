namespace BrimerelFisher.Xcalibur.AppLibrary
{
    /// <summary>
    /// An item that an application's expander lists.
    /// </summary>
    public class AppExpanderItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ApplicationPath { get; set; }
    }
}
