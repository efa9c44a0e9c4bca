namespace Torritix.SupportAssist.Client.Logger
{
    using System;
    using System.IO;
    using log4net;
    using log4net.Repository.Hierarchy;
    using log4net.Config;
    using log4net.Repository;
    using log4net.Appender;

    /// <summary>
    /// To Log errors
    /// </summary>
    /// <seealso cref="ILogger" />
    public class Logger : ILogger
    {
        private readonly log4net.ILog _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="Logger"/> class.
        /// </summary>
        /// <param name="type">Type of the currently used class.</param>
        /// <param name="logFilePath">The log file path.</param>
        public Logger(string type, string logFilePath = null)
        {
            // The log4net logger is named after the caller's type string.
            _log = log4net.LogManager.GetLogger(type);
            SetLogPath(type, logFilePath);
        }

        /// <summary>
        /// To Set the log path.
        /// </summary>
        /// <param name="path">Path Info.</param>
        /// <param name="logFilePath">The Log File Path</param>
        private void SetLogPath(string path, string logFilePath)
        {
            // Failures are swallowed so that constructing a logger never throws. The appenders
            // then keep whatever file they already had.
            try
            {
                // A blank or whitespace path falls back to the shared agent log under ProgramData.
                var appLog4NetPath = !string.IsNullOrWhiteSpace(logFilePath) ? logFilePath : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "SupportAssist", "Agent", "logs", "Application", "SupportAssistAgent.log");

                // Any type name containing "osrecovery", in any case, goes to the OsRecovery log,
                // even when an explicit path was given.
                if (path.ToLower().Contains("osrecovery"))
                    appLog4NetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "SupportAssist", "Agent", "logs", "OsRecovery", "OsRecovery.log");

                // This retargets the root appenders shared by every logger. The most recently
                // constructed Logger therefore decides the file for all of them.
                XmlConfigurator.Configure();
                Hierarchy hierarchy = (Hierarchy)log4net.LogManager.GetRepository();

                foreach (IAppender appender in hierarchy.Root.Appenders)
                {
                    if (appender is FileAppender fileAppender)
                    {
                        fileAppender.File = appLog4NetPath;
                        fileAppender.AppendToFile = true;
                        // ActivateOptions is needed for the new File and AppendToFile values to
                        // take effect. AppendToFile keeps earlier entries in the file.
                        fileAppender.ActivateOptions();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// To log an information.
        /// </summary>
        /// <param name="message">The Message For The Log.</param>
        public void Info(object message)
        {
            // A matching message is dropped entirely, not masked. The same rule applies to every
            // level below.
            if (!IsSensitiveMessage(message))
                _log.Info(message);
        }

        /// <summary>
        /// To log debug messages.
        /// </summary>
        /// <param name="message">The Message For The Log.</param>
        public void Debug(object message)
        {
            if (!IsSensitiveMessage(message))
                _log.Debug(message);
        }

        /// <summary>
        /// To log warnings.
        /// </summary>
        /// <param name="message">The Message For The Log.</param>
        public void Warn(object message)
        {
            if (!IsSensitiveMessage(message))
                _log.Warn(message);
        }

        /// <summary>
        /// To log errors.
        /// </summary>
        /// <param name="message">The Message for the Error.</param>
        public void Error(object message)
        {
            if (!IsSensitiveMessage(message))
                _log.Error(message);
        }

        /// <summary>
        /// To log Fatal Errors.
        /// </summary>
        /// <param name="message">The Message for the Error.</param>
        public void Fatal(object message)
        {
            if (!IsSensitiveMessage(message))
                _log.Fatal(message);
        }


        /// <summary>
        /// To check if the message has any sensitive information.
        /// </summary>
        /// <param name="obj">The Message for the Error.</param>
        /// <returns>True if there is any sensitive info otherwise false.</returns>
        private static bool IsSensitiveMessage(object obj)
        {
            // The match is a case-insensitive substring test. For example, "Token refreshed" or a
            // URL containing "username" suppresses the whole line.
            var message = obj.ToString().ToLowerInvariant();

            // "proxypassword" and "proxysecretcode" already contain the shorter words. "proxyuser"
            // is the only proxy entry that catches anything extra.
            if (message.Contains("username") ||
                 message.Contains("secretcode") ||
                 message.Contains("password") ||
                 message.Contains("token") ||
                 message.Contains("proxyuser") ||
                 message.Contains("proxypassword") ||
                 message.Contains("proxysecretcode")
                )
            {
                return true;
            }

            return false;
        }
    }
}
