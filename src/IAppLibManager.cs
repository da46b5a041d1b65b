using System.Collections.Generic;
using BrimerelFisher.Xcalibur.AppLibrary;
using BrimerelFisher.Xcalibur.AppLibrary.BaseInfo;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    /// <summary>
    /// Application library manager
    /// </summary>
    public interface IAppLibManager
    {
        /// <summary>
        /// Gets base information about application
        /// </summary>
        AppBaseInfo AppBaseInfo { get; }

        /// <summary>
        /// Gets appStore BaseInfos
        /// </summary>
        IEnumerable<AppStoreBaseInfo> AppStoreBaseInfos { get; }

        /// <summary>
        /// Check if app store content has been changed
        /// </summary>
        bool AppStoreChanged { get; set; }

        /// <summary>
        /// Get product information for a given application ID
        /// </summary>
        /// <param name="applicationId">Application id number</param>
        /// <param name="lastRunData"> Last data time</param>
        /// <returns><see cref="AppInfo"/> if ID is present, null if ID is not found</returns>
        AppInfo GetAppInfoByAppId(string applicationId, LastRunData lastRunData);

        /// <summary>
        /// Get Application Base Information for Custom tabId
        /// </summary>
        /// <param name="tabId"> Expander Id</param>
        /// <param name="tabName"> Expander Name</param>
        /// <param name="libRestoreNames"> Xapp Name</param>
        /// <param name="webRestoreNames"> Web links Name</param>
        /// <returns> Application Base Information</returns>
        AppBaseInfo GetCustomAppBaseInfo(int tabId, string tabName, List<string> libRestoreNames, List<string> webRestoreNames);

        /// <summary>
        /// Setup GATES Home page Acquisition items
        /// </summary>
        void SetUpGatesHeadChevron();

        /// <summary>
        /// Setup Acquire X Home page items
        /// </summary>
        void SetupAcquireXHomePageItems();
    }
}
