// Stands in for the host program's application information contract.
namespace BrimerelFisher.Xcalibur.AppLibrary
{
    public class AppInfo
    {
        public AppInfo(string applicationId, string applicationPath, string displayName, bool isInstalled, LastRunData lastRunData)
        {
            ApplicationId = applicationId;
            ApplicationPath = applicationPath;
            DisplayName = displayName;
            IsInstalled = isInstalled;
            LastRunData = lastRunData;
        }

        public string ApplicationId { get; }

        public string ApplicationPath { get; }

        public string DisplayName { get; }

        public bool IsInstalled { get; }

        public LastRunData LastRunData { get; }

        public string ParentName { get; set; }
    }

    public class LastRunData
    {
    }
}
