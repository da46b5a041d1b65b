using System.Collections.Generic;

namespace BrimerelFisher.Xcalibur.AppLibrary.BaseInfo
{
    /// <summary>
    /// One application or web link as a tab shows it.
    /// </summary>
    public class AppLibBaseInfo
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public string Image { get; set; }

        public bool Upgrade { get; set; }

        public string AppPath { get; set; }

        public List<AppExpanderItem> ExpandItems { get; set; }

        public bool ShowIt { get; set; }
    }
}
