/*
 * Runs the deployment steps in a fixed order on one deployment manager and turns their outcomes
 * into the process exit code. A failed runtime install is logged but does not stop the MSI
 * install, and the code it sets is not overwritten later. An exception from any step gives
 * UnKnownError instead.
 */
namespace Torritix.Services.SupportAssist.DeploymentManager
{
    using System;
    using Torritix.SupportAssist.Client.Utilities;
    using Torritix.SupportAssist.Client.Utilities.StateLogger;

    /// <summary>
    /// The start of SupportAssistDeploymentManager.exe.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Removes an older consumer install, installs the .NET Desktop Runtime and installs the embedded MSI
        /// with the TRANSFORMS=, DEPLOYMENTKEY= and SOURCE= arguments.
        /// </summary>
        /// <param name="args">The arguments</param>
        /// <returns>0, else the code of the first failure</returns>
        public static int Main(string[] args)
        {
            var exitCode = EErrorCode.None;
            try
            {
                IDeploymentManager deploymentManager = new Torritix.SupportAssist.Client.DeploymentManager.DeploymentManager();
                deploymentManager.UnInstallSupportAssistOlderVersions();

                if (!deploymentManager.InitiateDotNetRunTimeInstallProcess())
                {
                    // The agent is still installed: its own auto-update knows the same runtime codes.
                    exitCode = EErrorCode.DotNetRuntimeInstallFailed;
                    deploymentManager.LogInstallerStatus((int)exitCode, SystemStateLogLevel.Error);
                }

                deploymentManager.ExtractEmbededResources();
                string transforms = string.Empty, deploymentKey = string.Empty, source = string.Empty;
                foreach (var arg in args)
                {
                    // Each argument is split at its first '=', and names are matched
                    // case-insensitively. An argument without '=' gets an empty value, unknown
                    // names are ignored, and a repeated name keeps its last value. For example,
                    // "deploymentkey=a=b" sets deploymentKey to "a=b".
                    var separator = arg.IndexOf('=');
                    var value = separator < 0 ? string.Empty : arg.Substring(separator + 1);
                    switch (separator < 0 ? arg.ToUpperInvariant() : arg.Substring(0, separator).ToUpperInvariant())
                    {
                        case "TRANSFORMS": transforms = value; break;
                        case "DEPLOYMENTKEY": deploymentKey = value; break;
                        case "SOURCE": source = value; break;
                    }
                }

                var isInstalled = deploymentManager.InstallSupportAssist(deploymentManager.GetEmbeddedMsiFileName(), transforms, deploymentKey, source);
                var installStatus = isInstalled ? EErrorCode.None : EErrorCode.SupportAssistInstallFailed;
                deploymentManager.LogInstallerStatus((int)installStatus, isInstalled ? SystemStateLogLevel.Info : SystemStateLogLevel.Error);
                // The earlier runtime failure wins over the install result. For example, if the
                // runtime fails (2) and the MSI install also fails (3), the method returns 2 while
                // both statuses are still logged.
                if (exitCode == EErrorCode.None)
                {
                    exitCode = installStatus;
                }

                // This is inside the try, so it is skipped when an earlier step throws, and the
                // extracted files stay in place.
                deploymentManager.CleanUpExtractedFiles();
            }
            catch (Exception ex)
            {
                StateLogger.LogError("SupportAssist deployment failed", ex);
                exitCode = EErrorCode.UnKnownError;
            }

            return (int)exitCode;
        }
    }
}
