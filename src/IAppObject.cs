namespace BrimerelFisher.Xcalibur.AppLibManager
{
    /// <summary>
    /// A list of applications that is loaded from the registry or the app store catalogue.
    /// </summary>
    public interface IAppObject
    {
        void Load(int numberOfAvailableUpgrades = 0);
    }
}
