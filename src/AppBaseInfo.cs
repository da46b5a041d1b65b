using System.Collections.Generic;

namespace BrimerelFisher.Xcalibur.AppLibrary.BaseInfo
{
    /// <summary>
    /// What a tab shows: its applications and its web links.
    /// </summary>
    public class AppBaseInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<AppLibBaseInfo> AppLibBaseInfos { get; set; }

        public List<AppLibBaseInfo> AppWebBaseInfos { get; set; }
    }
}
