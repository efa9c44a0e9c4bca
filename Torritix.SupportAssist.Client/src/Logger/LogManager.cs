namespace Torritix.SupportAssist.Client.Logger
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using log4net;
    using log4net.Config;

    /// <summary>
    /// To Create the instance of logger.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Guards the one-time log4net setup shared by every thread.
        /// </summary>
        private static readonly object Lock = new object();
        private static bool _isInitialized;

        private static string _logFilePath;

        /// <summary>
        /// To Create a new or existing instance of a logger.
        /// </summary>
        /// <param name="type">Type of the class using logger.</param>
        /// <returns>An instance of logger.</returns>
        public static ILogger GetLogger(string type, string logFilePath = null)
        {
            // Double-checked: the outer test skips the lock once setup is done, and the inner test
            // stops two threads that both passed the outer one from configuring twice.
            if (!_isInitialized)
            {
                lock (Lock)
                {
                    if (!_isInitialized)
                    {
                        XmlConfigurator.Configure();
                        // Stored as global context properties so any layout in the log4net
                        // configuration can print pid and version on every line.
                        GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;

                        ////Added Process and Version in the Log
                        string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        GlobalContext.Properties["version"] = version;

                        _isInitialized = true;
                    }
                }
            }

            // The first non-empty path is kept for the whole process, and path arguments on later
            // calls are ignored. A null or empty first path is stored as well, so a later call can
            // still set it.
            if (!string.IsNullOrEmpty(_logFilePath))
            {
                return new Logger(type, _logFilePath);
            }
            else
            {
                _logFilePath = logFilePath;

                return new Logger(type, logFilePath);
            }
        }

        /// <summary>
        /// To Create instance of logger from the type.
        /// </summary>
        /// <param name="classType">Type of the Class.</param>
        /// <returns>To Create the Logger</returns>
        public static ILogger GetLogger(Type classType, string logFileName = null)
        {
            return GetLogger(classType.ToString(), logFileName);
        }
    }
}
