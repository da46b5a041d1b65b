namespace BrimerelFisher.Xcalibur.Localization
{
    public static class DialogStrings
    {
        /// <summary>
        /// Gets the display name of the GATES Head card.
        /// </summary>
        public static string GhCardDisplayName => "GATES Head";
    }
}
