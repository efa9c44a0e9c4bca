using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Torritix.SupportAssist.Client.SupportAssistInstallerWrapper
{
    [ExcludeFromCodeCoverage]
    public static class Program
    {
        #region "Private Members"

        [DllImport("kernel32.dll", EntryPoint = "FreeConsole")]
        static extern bool FreeConsole();
        static Helper helper;
        /// <summary>
        /// A new GUID is used for each run so that separate runs never share or delete each other's
        /// extract folder.
        /// </summary>
        private static string extractPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private static string embeddedZipFileName = "EmbededResource.zip"; 

        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        [ExcludeFromCodeCoverage]
        public static void Main(string[] args)
        {
            try
            {
                // The console is detached so the wrapper runs without a visible window.
                FreeConsole();
                ExtractEmbeddedResources(Assembly.GetExecutingAssembly());
                ExecuteInstaller(args);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("Error occurred.", ex);
            }
            finally
            {
                // Cleanup the extract directory.
                Cleanup(extractPath);
            }
        }

        /// <summary>
        /// This method extracts the embedded resource
        /// </summary>
        /// <param name="executingAssembly"></param>
        [ExcludeFromCodeCoverage]
        private static void ExtractEmbeddedResources(Assembly executingAssembly)
        {
            if (!Directory.Exists(extractPath))
            {
                Directory.CreateDirectory(extractPath);
            }

            // This must come before any return, because ExecuteInstaller later calls helper
            // without a null check.
            helper = helper ?? new Helper();

            // The match is a case-insensitive substring, because manifest names carry a namespace
            // prefix; the first match wins.
            string zipFileName = executingAssembly.GetManifestResourceNames().ToList().Find(x => x.ToLower().Contains(embeddedZipFileName.ToLower()));

            if (string.IsNullOrEmpty(zipFileName))
            {
                EventLogger.LogError("No Embedded zip file found.");
                return;
            }

            helper.ExtractEmbeddedResources(zipFileName, Path.Combine(extractPath, embeddedZipFileName), extractPath, true);
        }

        /// <summary>
        /// This method builds the process arguments and executes SupportAssist deployment manager.
        /// </summary>
        /// <param name="args">Needed process arguments</param>
        [ExcludeFromCodeCoverage]
        private static void ExecuteInstaller(string[] args)
        {
            WrapperConfig wrapperConfiguration = InstallerConfiguration.GetWrapperConfiguration();

            if (string.IsNullOrEmpty(wrapperConfiguration.FileName))
            {
                EventLogger.LogError("Executable file name is missing.");
                return;
            }

            string exePath = Path.Combine(extractPath, wrapperConfiguration.FileName);
            // A failed or skipped extraction shows up here as a missing file, since extraction
            // errors are only logged.
            if (!File.Exists(exePath))
            {
                EventLogger.LogError("Executable file not found.");
                return;
            }

            // With no arguments the configured default (empty) is kept.
            if (args.Length != 0)
            {
                wrapperConfiguration.Arguments = BuildArguments(args);
            }
            helper.ExecuteInstaller(exePath, wrapperConfiguration.Arguments, wrapperConfiguration.PredefinedArguments);  
        }

        /// <summary>
        /// This method deletes the specified directory
        /// </summary>
        /// <param name="directoryPath">Directory Path that need to be cleaned up</param>
        [ExcludeFromCodeCoverage]
        private static void Cleanup(string directoryPath)
        {
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    Directory.Delete(directoryPath, recursive: true);
                }
            }
            catch(Exception ex)
            {
                // Only the message is logged, and the exception is not passed on, so a locked file
                // does not fail the run.
                EventLogger.LogError("Error while cleaning SA extract directory. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// This method builds the arguments string to be passed to process
        /// </summary>
        /// <param name="args">String array with arguments</param>
        /// <returns>Arguments as string</returns>
        [ExcludeFromCodeCoverage]
        private static string BuildArguments(string[] args)
        {
            // An empty argument, or one holding a space, tab or quote, is quoted so that it stays one
            // argument: its quotes are escaped, and backslashes before a quote or the closing quote
            // are doubled. For example, the arguments /a and b c\ become: /a "b c\\"
            StringBuilder arguments = new StringBuilder();
            foreach (string arg in args)
            {
                arguments.Append(arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0 ? arg
                    : "\"" + Regex.Replace(Regex.Replace(arg, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"");
                arguments.Append(" ");
            }
            return arguments.ToString();
        }
    }
}
