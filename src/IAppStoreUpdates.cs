namespace BrimerelFisher.Xcalibur.AppLibManager
{
    /// <summary>
    /// Updates the app store catalogue from the server.
    /// </summary>
    public interface IAppStoreUpdates
    {
        void Download();
    }
}
