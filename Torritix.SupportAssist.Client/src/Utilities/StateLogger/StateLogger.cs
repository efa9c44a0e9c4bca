namespace Torritix.SupportAssist.Client.Utilities.StateLogger
{
    using System;
    using Torritix.SupportAssist.Client.Logger;

    /// <summary>
    /// Logs the installer's statuses and errors.
    /// </summary>
    public static class StateLogger
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(StateLogger));

        /// <summary>
        /// Logs an error with the exception's message.
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="ex">The exception</param>
        public static void LogError(string message, Exception ex)
        {
            Logger.Error($"{message}: {ex?.Message}");
        }

        /// <summary>
        /// Logs an installer status as "code: message".
        /// </summary>
        /// <param name="status">The status</param>
        /// <param name="ex">The exception, if any</param>
        /// <param name="logLevel">The level of the entry</param>
        public static void LogInstallerStatus(InstallerStatus status, Exception ex = null, SystemStateLogLevel logLevel = SystemStateLogLevel.Info)
        {
            var message = $"{status.StatusCode}: {status.StatusMessage}" + (ex == null ? string.Empty : $" {ex.Message}");
            if (logLevel == SystemStateLogLevel.Error)
            {
                Logger.Error(message);
            }
            else
            {
                Logger.Info(message);
            }
        }
    }
}
