namespace Torritix.SupportAssist.Client.AutoUpdateUtilities
{
    using System.Configuration;

    /// <summary>
    /// Constants of the installers that the agent runs.
    /// </summary>
    public static class AutoUpdateConstants
    {
        /// <summary>
        /// URL of the signed deployment catalog cabinet: the appSettings value of the same name, else the
        /// download host's.
        /// </summary>
        public static string DeploymentPackageManagerCabDownloadPath
        {
            get
            {
                var configuredPath = ConfigurationManager.AppSettings["DeploymentPackageManagerCabDownloadPath"];
                return string.IsNullOrWhiteSpace(configuredPath)
                    ? "https://downloads.torritix.com/SupportAssist/DeploymentPackageManager/DeploymentPackageManagerCatalog.cab"
                    : configuredPath;
            }
        }

        /// <summary>
        /// Exit codes of the installers, with Windows Installer's values where one fits.
        /// </summary>
        public enum ExitCode
        {
            Success = 0,
            SuccessWithReboot = 1641,
            SuccessButRebootIsRequired = 3010,
            AppRestartRequired = 3011,
            DowngradePreventedSuccess = 1638,
            InstallSuccessWithOrderChange = 3012,
            SuccessInstall = 3013,
            frameworkinstallationfailed = 1603,
            msihashvalidationfailed = 1620
        }
    }
}
