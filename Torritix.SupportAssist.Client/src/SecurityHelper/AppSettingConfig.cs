/*
 * Holds settings read from applicationSettings.json; CertificateUtility compares Build to "PROD",
 * ignoring case, to pick production or non-production trusted domain and certificate name lists.
 */
namespace Torritix.SupportAssist.Client.SecurityHelper
{
    /// <summary>
    /// If that file can't be read or parsed, IsProdEnvironment returns true.
    /// </summary>
    public class AppSettingConfig
    {
        // Build-(DEV/UAT/PROD)
        public string Build { get; set; }

        public string Project { get; set; }

        public string Version { get; set; }

        public int SchedulerIntervalInMinutes { get; set; }

        public string EnableWebRequestLogging { get; set; }

        public string UseSecurityToken { get; set; }

        public string HostName { get; set; }
        public string Port { get; set; }
        public int WorkflowJobFrequency { get; set; }
    }
}
