using System.Globalization;

namespace BrimerelFisher.Xcalibur.AppLibrary
{
    public static class SoftwareType
    {
        /// <summary>
        /// The kind of an application; its number is the Type of an app store catalogue entry.
        /// </summary>
        public enum Category
        {
            Application = 1,
            TngIcsw = 2,
            WebLink = 3
        }

        internal static Category GetCategory(string type) => (Category)int.Parse(type, CultureInfo.InvariantCulture);
    }
}
