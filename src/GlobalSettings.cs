namespace BrimerelFisher.Xcalibur.AppLibrary
{
    public static class GlobalSettings
    {
        /// <summary>
        /// Gets or sets the folder of the Xcalibur programs.
        /// </summary>
        public static string XcaliburPath { get; set; } = "C:\\Xcalibur\\system\\programs";
    }
}
