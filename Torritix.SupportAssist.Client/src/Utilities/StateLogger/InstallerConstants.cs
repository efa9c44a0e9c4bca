/*
 * Holds every installer status as a shared readonly instance and maps a status code back to it.
 * Codes 0 to 3 are exit statuses and codes from 101 are steps of removing older installs. An
 * unknown code gets a fresh status that carries it.
 */
namespace Torritix.SupportAssist.Client.Utilities.StateLogger
{
    using System.Linq;

    /// <summary>
    /// The statuses that the installer logs, each with a distinct code.
    /// </summary>
    public static class InstallerConstants
    {
        // The exit statuses of the deployment manager, with the codes of its EErrorCode.
        public static readonly InstallerStatus InstallationSucceeded = new InstallerStatus { StatusCode = "0", StatusMessage = "SupportAssist installed successfully" };
        public static readonly InstallerStatus UnKnownError = new InstallerStatus { StatusCode = "1", StatusMessage = "SupportAssist installation failed with an unknown error" };
        public static readonly InstallerStatus DotNetRuntimeInstallFailed = new InstallerStatus { StatusCode = "2", StatusMessage = "The .NET Desktop Runtime could not be installed" };
        public static readonly InstallerStatus SupportAssistInstallFailed = new InstallerStatus { StatusCode = "3", StatusMessage = "SupportAssist Commercial install or upgrade failed" };

        public static readonly InstallerStatus UninstallingOlderVersionOfSupportAssist = new InstallerStatus { StatusCode = "101", StatusMessage = "Uninstalling the older version of SupportAssist" };
        public static readonly InstallerStatus FailToUnInstallOlderSaDueToInvalidSignature = new InstallerStatus { StatusCode = "102", StatusMessage = "Older SupportAssist not uninstalled: its uninstaller signature is not valid" };
        public static readonly InstallerStatus FailToUnInstallOlderSaDueToUnknownError = new InstallerStatus { StatusCode = "103", StatusMessage = "Older SupportAssist not uninstalled: unknown error" };
        public static readonly InstallerStatus UnInstallingAppxPackage = new InstallerStatus { StatusCode = "104", StatusMessage = "Uninstalling the SupportAssist Appx package" };

        /// <summary>
        /// GetInstallerStatus searches only this array, so a new status field must be listed here
        /// or its code comes back as unknown. The array is declared after the fields because static
        /// initializers run in text order, and placed earlier it would hold nulls.
        /// </summary>
        private static readonly InstallerStatus[] AllStatuses =
        [
            InstallationSucceeded, UnKnownError, DotNetRuntimeInstallFailed, SupportAssistInstallFailed,
            UninstallingOlderVersionOfSupportAssist, FailToUnInstallOlderSaDueToInvalidSignature,
            FailToUnInstallOlderSaDueToUnknownError, UnInstallingAppxPackage
        ];

        /// <summary>
        /// Finds the status of a code.
        /// </summary>
        /// <param name="statusCode">The status code</param>
        /// <returns>The status, or the code with an unknown-status message</returns>
        public static InstallerStatus GetInstallerStatus(string statusCode)
        {
            // Matching is exact ordinal comparison, so "01" or " 1" does not find UnKnownError,
            // and a null code yields an unknown status with a null code. With duplicate codes the
            // first one listed would win.
            return AllStatuses.FirstOrDefault(s => s.StatusCode == statusCode)
                ?? new InstallerStatus { StatusCode = statusCode, StatusMessage = "Unknown installer status" };
        }
    }
}
