namespace Torritix.Services.SupportAssist.DeploymentManager
{
    using System;
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;
    using Torritix.SupportAssist.Client.Utilities;

    /// <summary>
    /// Helpers of the deployment manager.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The product edition that the user agent names.
        /// </summary>
        public const string ProjectType = "Commercial";

        /// <summary>
        /// Opens an HKLM key, or gives null when it is missing.
        /// </summary>
        public static Func<string, RegistryKey> GetSupportAssistRegistryKey { get; } = keyPath => new RegistryUtility().GetBaseRegistryValue().OpenSubKey(keyPath);

        /// <summary>
        /// Gets the file name at the end of a manifest resource name.
        /// </summary>
        /// <param name="resourceName">The resource name</param>
        /// <param name="separator">The separator of its parts</param>
        /// <returns>The last two parts, name and extension</returns>
        public static string GetFileName(string resourceName, char separator)
        {
            var parts = resourceName.Split(separator);
            return parts.Length < 2 ? resourceName : parts[parts.Length - 2] + separator + parts[parts.Length - 1];
        }

        /// <summary>
        /// Gets a value of an HKLM key as text.
        /// </summary>
        /// <param name="propertyName">The value name</param>
        /// <param name="keyPath">The key path</param>
        /// <returns>The value, or null when the key or value is missing</returns>
        public static string GetPropertyValue(string propertyName, string keyPath)
        {
            using (var key = GetSupportAssistRegistryKey(keyPath))
            {
                return key?.GetValue(propertyName)?.ToString();
            }
        }

        /// <summary>
        /// Gets the product code of the installed SupportAssist from the uninstall entries.
        /// </summary>
        /// <param name="uninstallKeyPath">The uninstall key path</param>
        /// <returns>The product code, or an empty string</returns>
        public static string GetSupportAssistInstalledPackageId(string uninstallKeyPath)
        {
            using (var uninstallKey = GetSupportAssistRegistryKey(uninstallKeyPath))
            {
                return uninstallKey?.GetSubKeyNames().FirstOrDefault(productCode =>
                {
                    using (var productKey = uninstallKey.OpenSubKey(productCode))
                    {
                        return productKey?.GetValue("DisplayName")?.ToString() == "Torritix SupportAssist";
                    }
                }) ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the system's temp folder.
        /// </summary>
        public static string GetSystemTempFolderPath()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Deletes the files, skipping empty paths and missing files.
        /// </summary>
        /// <param name="filePaths">The file paths</param>
        public static void DeleteFiles(string[] filePaths)
        {
            foreach (var filePath in filePaths.Where(path => !string.IsNullOrEmpty(path) && File.Exists(path)))
            {
                File.Delete(filePath);
            }
        }
    }
}
