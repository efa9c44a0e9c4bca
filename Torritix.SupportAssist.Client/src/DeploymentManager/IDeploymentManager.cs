/*
 * Declares the deployment steps as separate calls: extracting embedded resources, removing older
 * installs, installing the .NET runtime and the MSI, logging an exit status and cleaning up
 * extracted files.
 */
namespace Torritix.Services.SupportAssist.DeploymentManager
{
    using Torritix.SupportAssist.Client.Utilities;

    /// <summary>
    /// The steps of the SupportAssist deployment.
    /// </summary>
    public interface IDeploymentManager
    {
        void ExtractEmbededResources();

        void UnInstallSupportAssistOlderVersions();

        string GetEmbeddedMsiFileName();

        /// <summary>
        /// Callers through this interface get these empty-string defaults.
        /// </summary>
        bool InstallSupportAssist(string msiFileName, string mstFileName = "", string deploymentKey = "", string source = "");

        void LogInstallerStatus(int executionStatus, SystemStateLogLevel logLevel = SystemStateLogLevel.Info);

        void CleanUpExtractedFiles();

        bool InitiateDotNetRunTimeInstallProcess();
    }
}
