/*
 * Refreshes the local app store files from an FTP server, with every exception caught and logged
 * rather than thrown. Download checks connectivity, reads the package's last modified time and
 * compares it with a timestamp stored in the data folder. If the stamp is missing or differs, or
 * the package file is gone, it fetches the package, runs it into the data folder, moves every
 * non-XML file from there to the image folder, then writes the new stamp and publishes
 * AppStoreDownloadedEventArgs. AppLibManager handles that event by reloading the store and setting
 * AppStoreChanged.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using BrimerelFisher.UXLibrary.Common.Logging;
using BrimerelFisher.Xcalibur.AppLibrary;
using BrimerelFisher.Xcalibur.Framework.Common;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    [ExcludeFromCodeCoverage]
    [Export(typeof(IAppStoreUpdates))]
    public class AppStoreUpdates : IAppStoreUpdates
    {
        private readonly IEventBroker _eventBroker;
        private readonly ILogger _logger;

        [ImportingConstructor]
        public AppStoreUpdates(ILogger logger, IEventBroker eventBroker)
        {
            _logger = logger;
            _eventBroker = eventBroker;
        }

        public void Download()
        {
            try
            {
                _logger.LogInformation("internet check begin");
                // With no connection, Download returns without touching any file and without
                // publishing.
                if (!CheckInternet(_logger))
                {
                    return;
                }

                _logger.LogInformation("ftp check begin");
                var dataFolderPath = DataDirectoryLocator.GetDataFolderPath();
                var imgFolderPath = DataDirectoryLocator.GetImageFolderPath();
                var outputPath = DataDirectoryLocator.GetHtmlFolderPath();
                var downloadTo = Path.Combine(outputPath, "AppStoreUpdates2.EXE");
                var file = Path.Combine(dataFolderPath, "timeStamp.txt");
                //Get last uploaded version from ftp site
                var request = (FtpWebRequest) WebRequest.Create("ftp://downloads.appstore.example/appstore/AppStoreUpdates2.EXE");
                // MDTM asks only for the file's modification time, so nothing is downloaded unless
                // the stamp shows a change.
                request.Method = "MDTM";
                // Timeout is in milliseconds, so this is 10 seconds.
                request.Timeout = 10_000;
                request.Credentials = new NetworkCredential("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");
                // A failed request throws WebException, which the first catch logs.
                var response = (FtpWebResponse) request.GetResponse();
                var lastModified = response.LastModified;
                response.Close();
                // The stamp is the UTC time written with the invariant culture, so the text
                // compare below does not depend on the machine's time zone or locale.
                if (!File.Exists(file))
                {
                    //Need to download and extract.
                    GetAppStoreUpdatesPackageFromFtpSite(_logger, downloadTo, dataFolderPath, imgFolderPath);
                    // The stamp is written only when the package file exists. A failed download
                    // throws before this point, leaving the old stamp in place, so the next run
                    // tries again.
                    if (File.Exists(downloadTo))
                    {
                        File.WriteAllText(file, lastModified.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
                        SendAppStoreDownloaded();
                    }
                }
                else if (File.ReadAllText(file) != lastModified.ToUniversalTime().ToString(CultureInfo.InvariantCulture) ||
                         !File.Exists(downloadTo))
                {
                    //Need to download and extract.                     

                    GetAppStoreUpdatesPackageFromFtpSite(_logger, downloadTo, dataFolderPath, imgFolderPath);
                    if (File.Exists(downloadTo))
                    {
                        File.WriteAllText(file, lastModified.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
                        SendAppStoreDownloaded();
                    }
                }

                _logger.LogInformation("Successfully downloaded AppStore updates");
            }
            catch (WebException ex)
            {
                // Connection failures end up here, so the caller's task never faults.
                _logger.LogError("Unable to connect to Server to download AppStore updates" + ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
            }
        }

        private static bool CheckInternet(ILogger logger)
        {
            bool isConnected = false;
            try
            {
                // Any exception from the check, including one from the native call, is logged and
                // treated as not connected.
                isConnected = InternetUtilities.IsConnected();
            }
            catch (Exception ex)
            {
                logger.LogError("Check internet failed" + ex);
            }
            return isConnected;
        }

        private static void GetAppStoreUpdatesPackageFromFtpSite(ILogger logger, string downloadTo,
                                                           string dataFolderPath, string imgFolderPath)
        {
            logger.LogInformation("ftp download begin");
            // Deleting first means the File.Exists check after DownloadFile reflects this download
            // only; File.Delete does not throw when the file is absent.
            File.Delete(downloadTo);
            using (var webClient = new WebClient())
            {
                webClient.Credentials = new NetworkCredential("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");
                webClient.DownloadFile("ftp://downloads.appstore.example/appstore/AppStoreUpdates2.EXE", downloadTo);
            }

            if (File.Exists(downloadTo))
            {
                // The package is run with its target set to the data folder. UseShellExecute is
                // false, so it starts directly rather than through the shell.
                var process = new Process
                {
                    StartInfo =
                    {
                        FileName = downloadTo,
                        UseShellExecute = false,
                        Arguments = "/t:" + dataFolderPath + " /q:a"
                    }
                };
                process.Start();
                // Waiting for exit ensures the unpacked files are all in place before
                // UpdateAppStore moves them.
                process.WaitForExit();
                process.Close();
            }

            UpdateAppStore(logger, dataFolderPath, imgFolderPath);
        }

        private static void UpdateAppStore(ILogger logger, string dataFolderPath, string imgFolderPath)
        {
            // XML files stay in the data folder; every other file is moved into the image folder.
            foreach (var sourceName in Directory.GetFiles(dataFolderPath).Where(filePath => !filePath.EndsWith(".xml")))
            {
                var fileName = Path.GetFileName(sourceName);
                if (!string.IsNullOrEmpty(fileName))
                {
                    string destName = Path.Combine(imgFolderPath, fileName);
                    try
                    {
                        // Any existing file at the destination is removed first, because File.Move
                        // throws when the destination exists.
                        if (File.Exists(destName))
                        {
                            File.Delete(destName);
                        }

                        File.Move(sourceName, destName);
                    }
                    catch (Exception e)
                    {
                        // The per-file catch lets one failed move be logged without stopping the
                        // rest.
                        logger.LogError(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Published with this instance as the sender; AppLibManager's subscriber reloads the store
        /// on receipt.
        /// </summary>
        private void SendAppStoreDownloaded() =>
                _eventBroker.Publish(this, new AppStoreDownloadedEventArgs());
    }

    [ExcludeFromCodeCoverage]
    static class InternetUtilities
    {
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int description, int reservedValue);

        //To determine whether there was Internet
        public static bool IsConnected()
        {
            // The native call reports whether any connection is configured; a DNS lookup of a
            // public host name then confirms real reachability.
            if (!InternetGetConnectedState(out _, 0))
            {
                return false;
            }

            try
            {
                //To determine whether there was Internet
                Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch (SocketException)
            {
                // A failed lookup means no internet. Exceptions other than SocketException reach
                // CheckInternet, which logs them and returns false.
                return false;
            }
        }
    }
}
