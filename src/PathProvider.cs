using System.IO;
using System.Linq;
using BrimerelFisher.UXLibrary.Common.Logging;

namespace BrimerelFisher.Xcalibur.AppLibrary
{
    /// <summary>
    /// Picks the first path of a <see cref="PathInfo"/> that exists on disk.
    /// </summary>
    public class PathProvider
    {
        private readonly PathInfo _pathInfo;
        private readonly string _productName;
        private readonly string _releaseIdentifier;
        private readonly ILogger _logger;

        public PathProvider(PathInfo pathInfo, string productName, string releaseIdentifier, ILogger logger)
        {
            _pathInfo = pathInfo;
            _productName = productName;
            _releaseIdentifier = releaseIdentifier;
            _logger = logger;
        }

        /// <summary>
        /// Gets the registry's application path, its installation path or the app store's path,
        /// the first that exists on disk; empty when none does.
        /// </summary>
        public string ValidatedApplicationPath
        {
            get
            {
                var path = new[] {_pathInfo.RegApplicationPath, _pathInfo.RegInstallationPath, _pathInfo.StoreApplicationPath}
                    .FirstOrDefault(File.Exists);
                if (path == null)
                {
                    _logger?.LogInformation($"No path of {_productName} {_releaseIdentifier} exists: {_pathInfo.StoreApplicationPath}");
                }

                return path ?? string.Empty;
            }
        }
    }
}
