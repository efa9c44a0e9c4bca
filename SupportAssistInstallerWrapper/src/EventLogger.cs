using System;
using System.Diagnostics;

namespace Torritix.SupportAssist.Client.SupportAssistInstallerWrapper
{
    public static class EventLogger
    {
        /// <summary>
        /// This method logs the error to windows event logs
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        /// <param name="ex">Exception object that should be logged.</param>
        public static void LogError(string message, Exception ex = null)
        {
            // Any failure here is swallowed, so logging never throws back into the caller's catch
            // or finally block.
            try
            {
                using (EventLog log = new EventLog { Source = "SupportAssist" })
                {
                    // The exception text is appended only when an exception with a non-empty
                    // message is given; otherwise the bare message is written.
                    if (!string.IsNullOrEmpty(ex?.Message))
                    {
                        log.WriteEntry(message + "\n" + ex.Message, EventLogEntryType.Error);
                    }
                    else
                    {
                        log.WriteEntry(message, EventLogEntryType.Error);
                    }
                }
            }
            catch
            {
                //To protect the application from crashing in edge cases.
            }
        }
    }
}
