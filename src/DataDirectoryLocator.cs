using System;
using System.IO;

namespace BrimerelFisher.Xcalibur.AppLibrary
{
    /// <summary>
    /// The folders of the app store under the running program's base folder; each is created
    /// when missing.
    /// </summary>
    public static class DataDirectoryLocator
    {
        /// <summary>
        /// Gets the folder of the app store catalogue's .xml files.
        /// </summary>
        public static string GetDataFolderPath() => Folder(AppDomain.CurrentDomain.BaseDirectory, "data");

        /// <summary>
        /// Gets the folder of the pages, which holds img/ and the downloaded package.
        /// </summary>
        public static string GetHtmlFolderPath() => Folder(AppDomain.CurrentDomain.BaseDirectory, "html");

        /// <summary>
        /// Gets the img/ folder that icon paths such as "img/freeStyle.png" are relative to.
        /// </summary>
        public static string GetImageFolderPath() => Folder(GetHtmlFolderPath(), "img");

        private static string Folder(string parent, string name) => Directory.CreateDirectory(Path.Combine(parent, name)).FullName;
    }
}
