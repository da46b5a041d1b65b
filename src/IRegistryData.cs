/*
 * Declares the contract for reading installed product data from the Windows registry into
 * AppLibInfo nodes held by ProductCollection, plus lookups of install paths, help paths and
 * whether particular products are installed. The signatures chain together: GetSoftwareString
 * hands out a subkey and product name, GetReleaseIdentifier takes that subkey and returns product
 * and version keys through out parameters, and those keys feed the product, application and
 * release node readers.
 */
using Microsoft.Win32;
using BrimerelFisher.Xcalibur.AppLibrary;
using System;
using System.Collections.Generic;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    public interface IRegistryData
    {
        AppLibInfos ProductCollection { get; }

        string GetXcaliburPath();

        string GetHomePageAppPath();

        void Read(List<AppStoreInfo> appStoreInfoList);

        AppLibInfo CreateProductInfoNode(string nodeType, string productName, RegistryKey productRegistryKey, RegistryKey productVersionKey, string buildVersion, string versionString, AppStoreInfo appStoreInfo);

        string GetReleaseIdentifier(RegistryKey subkey, string softwareString, out RegistryKey productRegistryKey, out RegistryKey versionKey);

        /// <summary>
        /// The index selects an entry of productNames, and the product name and opened subkey come
        /// back through out parameters.
        /// </summary>
        string GetSoftwareString(string regTopKeyString, int index, string[] productNames, out string productName, out RegistryKey subkey);

        AppLibInfo ReadApplicationNode(string type, string productName, string buildVersion, string versionString, RegistryKey productRegistryKey, RegistryKey productVersionKey, AppStoreInfo appStoreInfo);

        void ReadReleaseNode(string productName, ReleaseInfo productDetail, RegistryKey minorVersionKey);

        void ReadReleaseNodes(string productName, string softwareString, string releaseIdentifier, RegistryKey versionKey, AppLibInfo appLibInfo);

        bool ProductNodeAlreadyExist(AppLibInfo appLibInfo);

        /// <summary>
        /// This overload of Read also takes the registry top key as a string, where the other
        /// overload takes only the app store list.
        /// </summary>
        void Read(string regTopKeyString, List<AppStoreInfo> appStoreInfoList);

        void LogException(Exception ex);

        /// <summary>
        /// Unlike ReadApplicationNode, this takes a SoftwareType.Category and a latest build number
        /// instead of a type string and version string, and returns nothing.
        /// </summary>
        void ReadProductNode(string productName, string softwareString, string releaseIdentifier, SoftwareType.Category productCategory, string latestBuildNumber, RegistryKey productRegistryKey, RegistryKey versionKey, AppStoreInfo appStoreInfo);

        bool IsAcquireXDriverInstalled();

        bool IsLcDirectControlInstalled();

        bool IsTribidInstalled();

        bool IsExplorisInstalled();

        bool IsTsqInstalled();

        string GetGatesheadInstrumentsHelpPath();

        string GetGatesheadConsumablesHelpPath();
    }
}
