using System.Diagnostics;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Finds and removes the SupportAssist Appx package through PowerShell.
    /// </summary>
    public static class AppxDeploymentUtility
    {
        private const string GetPackageCommand = "Get-AppxPackage -AllUsers -Name *SupportAssist*";

        /// <summary>
        /// Checks if the SupportAssist Appx package is installed for any user.
        /// </summary>
        /// <returns>True if the package is found</returns>
        public static bool IsAppxPackageInstalled()
        {
            return !string.IsNullOrWhiteSpace(RunPowerShell(GetPackageCommand));
        }

        /// <summary>
        /// Removes the SupportAssist Appx package for all users.
        /// </summary>
        public static void UnInstallAppxPackage()
        {
            RunPowerShell(GetPackageCommand + " | Remove-AppxPackage -AllUsers");
        }

        private static string RunPowerShell(string command)
        {
            var startInfo = new ProcessStartInfo("powershell.exe", $"-NoProfile -NonInteractive -Command \"{command}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };

            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
