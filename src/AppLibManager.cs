using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using BrimerelFisher.UXLibrary.Common.Logging;
using BrimerelFisher.Xcalibur.AppLibrary;
using BrimerelFisher.Xcalibur.AppLibrary.BaseInfo;
using BrimerelFisher.Xcalibur.Framework.Common;
using BrimerelFisher.Xcalibur.Service.Contract;
using BrimerelFisher.Xcalibur.Service.Contract.Application;
using System.Collections.Generic;
using System.Linq;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    /// <summary>
    /// Application library manager
    /// </summary>
    [Export(typeof(IAppLibManager))]
    [Export(typeof(IApplicationInit))]
    [ApplicationInit(Priority.Medium)]
    public class AppLibManager : IAppLibManager, IApplicationInit, IDisposable
    {
        /// <summary>
        /// Every public query reads _appHomeObject, _appLibObject or _appAllObject, so LoadAppStore
        /// (run by InitCritical) must have run first.
        /// </summary>
        private readonly IAppStoreUpdates _appStoreUpdates;
        private readonly IEventBroker _eventBroker;
        private readonly ILogger _logger;
        private readonly ISecurityCheckProvider _securityCheckProvider;
        private readonly IRegistryData _registryData;
        private AppAllObject _appAllObject;
        private AppHomeObject _appHomeObject;
        private AppLibObject _appLibObject;
        /// <summary>
        /// The delegate is kept so that Unsubscribe passes the same instance that Subscribe
        /// registered.
        /// </summary>
        private EventHandler<AppStoreDownloadedEventArgs> _appStoreDownloadedEventHandler;
        private bool _isDisposed;


        /// <summary>
        /// Initializes a new instance of the <see cref="AppLibManager"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="appStoreUpdates">Updates the app store from the Server</param>
        /// <param name="eventBroker">The event broker.</param>
        /// <param name="securityCheckProvider"> Security Check Provider</param>
        /// <param name="registryData">Register Data</param>
        [ImportingConstructor]
        public AppLibManager(ILogger logger, IAppStoreUpdates appStoreUpdates, IEventBroker eventBroker,
                             ISecurityCheckProvider securityCheckProvider, IRegistryData registryData)
        {
            _logger = logger;
            _appStoreUpdates = appStoreUpdates;
            _eventBroker = eventBroker;
            _registryData = registryData;
            _securityCheckProvider = securityCheckProvider;

            // A null provider is only logged here; construction goes on and the null is passed
            // into AppHomeObject on every load.
            if (_securityCheckProvider == null)
            {
                _logger?.LogError("[AppLibManager.ctor] security Check Provider cannot be null");
            }

            // This flag is set only after a downloaded store has been reloaded. It is settable so
            // callers can reset it once they have consumed the change.
            AppStoreChanged = false;

            Subscribe();
        }


        /// <summary>
        /// Gets base information about application
        /// </summary>
        public AppBaseInfo AppBaseInfo { get; private set; }

        /// <summary>
        /// Gets appStore BaseInfos
        /// </summary>
        public IEnumerable<AppStoreBaseInfo> AppStoreBaseInfos { get; private set; }

        /// <summary>
        /// Check if app store content has been changed
        /// </summary>
        public bool AppStoreChanged { get; set; }

        /// <summary>
        /// Get product information for a given application ID
        /// </summary>
        /// <param name="applicationId">Application id number</param>
        /// <param name="lastRunData"> Last data time</param>
        /// <returns><see cref="AppInfo"/> if ID is present, null if ID is not found</returns>
        public AppInfo GetAppInfoByAppId(string applicationId, LastRunData lastRunData)
        {
            // The registry checks run in this order and the first installed match wins. If none
            // match, the id stays "MS Tune" and is searched as is.
            if (applicationId == "MS Tune")
            {
                if (_registryData.IsTribidInstalled())
                {
                    applicationId = "34002";
                }
                else if (_registryData.IsExplorisInstalled())
                {
                    applicationId = "34003";
                }
                else if (_registryData.IsTsqInstalled())
                {
                    applicationId = "34004";
                }
            }

            //Each App could appear under Home Page or under AppLibrary
            var info = _appHomeObject.HomeAppInfos.AppLibInfoList.FirstOrDefault(x => x.Tag.Equals(applicationId)) 
                       ?? _appLibObject.AppLibInfos.AppLibInfoList.FirstOrDefault(x => x.Tag.Equals(applicationId));
            // Home entries are searched before library entries, so a tag present in both resolves
            // to the home entry.
            if (info != null)
            {
                return new AppInfo(info.Tag, info.ApplicationPath,
                                   info.DisplayName, info.IsInstalledApp(), lastRunData);
            }


            // As a fallback, expander items under each home app are matched by Id. The result is
            // marked not installed and carries the parent's display name, and it is null when
            // nothing matches.
            var appInfo = _appHomeObject.HomeAppInfos.AppLibInfoList.SelectMany(appLib => appLib.AppExpanderItemList,
                          (appLib, expander) => new {appLib, expander}).Where(d => d.expander.Id.Equals(applicationId))
                          .Select(d => new AppInfo(applicationId, d.expander.ApplicationPath,
                                                   d.expander.Name, false, lastRunData) {ParentName = d.appLib.DisplayName})
                          .FirstOrDefault();

            return appInfo;
        }

        /// <summary>
        /// Get Application Base Information for Custom tabId
        /// </summary>
        /// <param name="tabId"> Expander Id</param>
        /// <param name="tabName"> Expander Name</param>
        /// <param name="libRestoreNames"> Xapp Name</param>
        /// <param name="webRestoreNames"> Web links Name</param>
        /// <returns> Application Base Information</returns>
        public AppBaseInfo GetCustomAppBaseInfo(int tabId, string tabName, List<string> libRestoreNames, List<string> webRestoreNames)
        {
            return _appAllObject.GetCustomAppBaseInfo(tabId, tabName, libRestoreNames, webRestoreNames);
        }

        /// <summary>
        /// Setup GATES Home page Acquisition items
        /// </summary>
        public void SetUpGatesHeadChevron()
        {
            // AppAllObject is built from the current home and library objects, so it has to be
            // rebuilt after any home page change.
            _appHomeObject.SetUpGatesHeadChevron();
            //Update all after Home Applications are setup
            _appAllObject = new AppAllObject(_appHomeObject, _appLibObject);
            // This assigns a new instance, so callers holding the previous AppBaseInfo must read
            // the property again.
            AppBaseInfo = _appAllObject.AppBaseInfo;
        }

        /// <summary>
        /// Setup Acquire X Home page items
        /// </summary>
        public void SetupAcquireXHomePageItems()
        {
            _appHomeObject.SetupAcquireXHomePageItems();
            //Update all after Home Applications are setup
            _appAllObject = new AppAllObject(_appHomeObject, _appLibObject);
            AppBaseInfo = _appAllObject.AppBaseInfo;
        }

        /// <summary>
        /// The store is reloaded before the flag is raised, so a reader that sees AppStoreChanged
        /// true also sees the new AppBaseInfo.
        /// </summary>
        private void AppStoreDownloaded(object sender, AppStoreDownloadedEventArgs e)
        {
            LoadAppStore();
            AppStoreChanged = true;
        }

        /// <summary>
        /// Downloads AppStore updates, if AppStore need to be updated
        /// This method won't block the thread until finish
        /// </summary>
        private void DownloadAppStoreUpdates()
        {
            // The download is not awaited. Its exceptions are only logged, and the caller returns
            // at once.
            Brimerel.Xcalibur.Service.Utilities.AsyncUtilities.FireAndForget(Task.Run(()=> _appStoreUpdates.Download()),
                                                                    exception => _logger.LogError(exception), false, null);
        }

        /// <summary>
        /// Load application store content from disk files
        /// </summary>
        public void LoadAppStore()
        {
            _logger.LogInformation("AppStore begin");

            //Load AppStoreInfo
            var appStoreObject = new AppStoreObject();
            appStoreObject.Load(0);

            //Initialize App Library
            _appLibObject = new AppLibObject(appStoreObject.AppStoreInfos.AppLibMenuList, _logger);
            // UpdateAll must run before appStoreObject.Update so the store sees the deduplicated
            // list with NeedUpgrade and icon paths already set.
            _appLibObject.UpdateAll();
            appStoreObject.Update(_appLibObject.AppLibInfos);
            AppStoreBaseInfos = appStoreObject.AppStoreBaseInfos;
    
            //Initialize Home Page  
            _appHomeObject = new AppHomeObject(_securityCheckProvider, _registryData, _logger);
            // The home page is loaded after the library, and AppAllObject is built last because it
            // combines both.
            _appHomeObject.Load(0);

            _appAllObject = new AppAllObject(_appHomeObject, _appLibObject);
            AppBaseInfo = _appAllObject.AppBaseInfo;

            _logger.LogInformation("AppStore end");
        }

        private void Subscribe()
        {
            _appStoreDownloadedEventHandler = AppStoreDownloaded;
            _eventBroker.Subscribe<AppStoreDownloadedEventArgs>(_appStoreDownloadedEventHandler);
        }

        /// <summary>
        /// Release resources used by this class
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls are ignored, so the handler is unsubscribed only once.
            if (!_isDisposed)
            {
                _isDisposed = true;
                Unsubscribe();
            }
        }

        private void Unsubscribe()
        {
            _eventBroker.Unsubscribe<AppStoreDownloadedEventArgs>(_appStoreDownloadedEventHandler);
        }


        /// <summary>
        /// The store is loaded synchronously here, so its content is available before
        /// InitNonCritical runs.
        /// </summary>
        public void InitCritical(ISystemModel model) { LoadAppStore(); }

        public Task InitNonCritical(ISystemModel model)
        {
            // Auto update runs only when the client feature is on; otherwise only the content
            // already on disk is used.
            if (model.ClientFeatures.EnableXAppStoreAutoUpdate)
            {
                _logger?.LogInformation("XAppStoreAutoUpdate was enabled");
                DownloadAppStoreUpdates();
            }
            else
            {
                _logger?.LogInformation("XAppStoreAutoUpdate was disabled");
            }

            // The task completes immediately because the download runs in the background.
            return Task.CompletedTask;
        }
    }
}
