/*
 * Combines the home-page entries and the installed-library entries into one ordered app list, plus
 * a separate web-link list, then projects both into AppBaseInfo view objects. The constructor
 * fixes the order once. Library entries flagged by IsTngIcsw come first, then non-legacy home
 * entries in their source order, then legacy home entries and the remaining installed entries
 * merged and sorted by DisplayName. AppBaseInfo is the unfiltered snapshot built at construction
 * with Id 0, while GetCustomAppBaseInfo builds fresh view objects on every call and marks
 * restore-list names as hidden.
 */
using System.Linq;
using BrimerelFisher.Xcalibur.AppLibrary;
using BrimerelFisher.Xcalibur.AppLibrary.BaseInfo;
using System.Collections.Generic;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    internal class AppAllObject
    {
        private readonly List<AppLibInfo> _appAllInfos;
        private readonly List<AppLibInfo> _appWebLinkInfos;

        public AppAllObject(AppHomeObject appHomeObject, AppLibObject appLibObject)
        {
            _appAllInfos = new List<AppLibInfo>();
            _appWebLinkInfos = new List<AppLibInfo>();

            // Load the installed tngapps to the _appAllInfos
            _appAllInfos.AddRange(appLibObject.AppLibInfos.AppLibInfoList.FindAll(x => x.IsInstalledApp() && x.IsTngIcsw()));

            // clear ReleaseMain so there is no number string appended
            foreach (AppLibInfo appLibInfo in _appAllInfos)
            {
                appLibInfo.ReleaseMain = string.Empty;
            }

            // Add non-legacy home apps after tngapps
            _appAllInfos.AddRange(appHomeObject.HomeAppInfos.AppLibInfoList.FindAll(x => !x.IsLegacy()));

            // Legacy home apps
            var legacyHomeApps = new List<AppLibInfo>();
            // Legacy home entries and non-IsTngIcsw installed entries share one list before
            // sorting so that they interleave by name; OrderBy is stable, so two entries with
            // equal DisplayName keep the home entry before the library entry.
            legacyHomeApps.AddRange(appHomeObject.HomeAppInfos.AppLibInfoList.FindAll(x => x.IsLegacy()));

            // Add installed apps that are not tngapps
            legacyHomeApps.AddRange(appLibObject.AppLibInfos.AppLibInfoList.FindAll(x => x.IsInstalledApp() && !x.IsTngIcsw()));

            // Sort these apps alphabetically
            List<AppLibInfo> sortedLegacyApps = legacyHomeApps.OrderBy(x => x.DisplayName).ToList();

            // Add them after tngapps and non-legacy home apps
            _appAllInfos.AddRange(sortedLegacyApps);

            // sorted weblinks alphabetically
            _appWebLinkInfos.AddRange(appLibObject.AppLibInfos.AppLibInfoList.FindAll(x => x.IsWebLink()).OrderBy(x => x.DisplayName).ToList());

            // Must stay after both lists are filled, since GetAppInfoList copies their current
            // contents into new view objects.
            AppBaseInfo = GetAppBaseInfo();
        }

        public AppBaseInfo AppBaseInfo { get; }

        /// <summary>
        /// Each call projects new view objects, so hiding here never touches AppBaseInfo or the
        /// result of an earlier call; a null restore list leaves every item with its own IsShow
        /// value.
        /// </summary>
        public AppBaseInfo GetCustomAppBaseInfo(int tabId, string tabName, List<string> libRestoreNames,List<string> webRestoreNames)
        {

            var appLibBaseInfos = GetAppInfoList(_appAllInfos);
            var appWebBaseInfos = GetAppInfoList(_appWebLinkInfos);
            HideRestoreNames(appLibBaseInfos, libRestoreNames);
            HideRestoreNames(appWebBaseInfos, webRestoreNames);
            return new AppBaseInfo { Id = tabId, Name = tabName, AppLibBaseInfos = appLibBaseInfos, AppWebBaseInfos = appWebBaseInfos };
        }

        private AppBaseInfo GetAppBaseInfo()
        {
            var appLibBaseInfos = GetAppInfoList(_appAllInfos);
            var appWebBaseInfos = GetAppInfoList(_appWebLinkInfos);
            return new AppBaseInfo { Id = 0, AppLibBaseInfos = appLibBaseInfos, AppWebBaseInfos = appWebBaseInfos };
        }

        private List<AppLibBaseInfo> GetAppInfoList(List<AppLibInfo> appLibInfos)
        {
            // Name is DisplayName, a space, then DisplayReleaseMain; an empty or null
            // DisplayReleaseMain leaves a trailing space, so "Quan Browser" becomes "Quan Browser
            // ". Expander items keep only Name and Id.
            return appLibInfos.Select(
                x =>
                    new AppLibBaseInfo
                    {
                        Name = x.DisplayName + " " + x.DisplayReleaseMain,
                        Id = x.Tag,
                        Image = x.IconPath,
                        Upgrade = x.NeedUpgrade,
                        AppPath = x.ApplicationPath,
                        ExpandItems = x.AppExpanderItemList.Select(
                            y =>
                                new AppExpanderItem
                                {
                                    Name = y.Name,
                                    Id = y.Id
                                }).ToList(),
                        ShowIt = x.IsShow
                    }).ToList();
        }

        /// <summary>
        /// Only ever clears ShowIt and never sets it back; the match is case-sensitive, and the
        /// inner loop stops at the first restore name that matches.
        /// </summary>
        private void HideRestoreNames(List<AppLibBaseInfo> appInfoList, List<string> restoreNames)
        {
            if (restoreNames == null)
                return;
            foreach (var appLibBaseInfo in appInfoList)
            {
                foreach (var restoreName in restoreNames)
                {
                    // The whole composed name, blanks at its ends aside: "Browser" hides neither
                    // "Quan Browser" nor "Library Browser".
                    if (appLibBaseInfo.Name.Trim() == restoreName.Trim())
                    {
                        appLibBaseInfo.ShowIt = false;
                        break;
                    }
                }
            }
        }
    }
}
