/*
 * Carries no data; publishing it signals refreshed app store files.
 */
using System;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    internal class AppStoreDownloadedEventArgs : EventArgs
    {
    }
}
