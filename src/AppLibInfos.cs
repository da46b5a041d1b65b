/*
 * Pairs an application list, created empty, with an integer UpgradeCount kept separately from it.
 */
using System.Collections.Generic;

namespace BrimerelFisher.Xcalibur.AppLibrary
{
    public class AppLibInfos
    {
        public List<AppLibInfo> AppLibInfoList { get; set; } = new List<AppLibInfo>();

        public int UpgradeCount { get; set; }
    }
}
