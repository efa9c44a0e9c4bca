namespace Torritix.SupportAssist.Client.DownloadManager
{
    using System.IO;
    using System;

    public static class DownloadManagerConstant
    {
        /// <summary>
        /// Returns the same per-process GUID on every access, so every path built from it in one
        /// run names the same folder.
        /// </summary>
        public static string RandomGuidString => RandomGuid;

        public static readonly string SupportAssistProgramDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"torritix\SupportAssist");

        // Temp Download Path Masking
        private static readonly string RandomGuid = Guid.NewGuid().ToString();
        /// <summary>
        /// Static initializers run in text order, so RandomGuid must stay declared above this line;
        /// otherwise RandomGuidString is still null here and Path.Combine throws. The default is a
        /// per-process folder such as %TEMP%\SupportAssistAgent\&lt;guid&gt;.
        /// </summary>
        public static string TemporaryDownloadPath { get; set; } = Path.Combine(Path.GetTempPath(), "SupportAssistAgent", RandomGuidString);

        /// <summary>
        /// The temporary directory used during download process.
        /// </summary>
        public const string TempDirectory = @"SupportAssistAgent";

        /// <summary>
        /// The time interval in milliseconds before retrying the Downloading files.
        /// </summary>
        public const int RetryInMilliseconds = 30 * 1000;

        /// <summary>
        /// The support assist directory
        /// </summary>
        public const string SupportAssistDirectory = @"torritix\SupportAssist";

        /// <summary>
        /// I HttpClient with proxy
        /// </summary>
        public const string HttpClientWithProxy = "DownloadManagerHttpClientWithProxy";

        /// <summary>
        /// I HttpClient without proxy
        /// </summary>
        public const string HttpClientWithoutProxy = "DownloadManagerHttpClientWithoutProxy";
    }
}
