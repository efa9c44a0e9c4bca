using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.SupportAssistInstallerWrapper
{
    static class InstallerConfiguration
    {
        /// <summary>
        /// This method provides the configuration information needed to invoke deployment manager
        /// </summary>
        /// <returns>Returns wrapper configuration</returns>
        internal static WrapperConfig GetWrapperConfiguration()
        {
            // The file name must match an entry in the embedded archive, because ExecuteInstaller
            // looks for it directly under the extract folder.
            WrapperConfig config = new WrapperConfig();
            config.FileName = "SupportAssistDeploymentManager.exe";
            config.Arguments = string.Empty;
            // An empty list means no "location" argument is added.
            config.PredefinedArguments = new List<string>();
            return config;
        }
    }
}
