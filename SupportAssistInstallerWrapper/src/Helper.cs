/*
 * Copies a resource embedded in the running assembly to a file, optionally unzipping it, and runs
 * an executable hidden, waiting until it exits. Both methods catch every exception and log it
 * through EventLogger.LogError, so a failure never reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Torritix.SupportAssist.Client.SupportAssistInstallerWrapper
{
    public class Helper
    {
        /// <summary>
        /// Gets embedded resources and extract
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="binaryPath"></param>
        public void ExtractEmbeddedResources(string resource, string binaryPath, string extractPath, bool decompress)
        {
            try
            {
                using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);

                // A null stream means no resource has that name; then nothing is written and
                // nothing is logged.
                if (stream != null)
                {
                    byte[] bytes = new byte[(int)stream.Length];

                    stream.Read(bytes, 0, bytes.Length);

                    File.WriteAllBytes(binaryPath, bytes);

                    if (decompress)
                    {
                        // The file just written at binaryPath is read as a zip archive; it stays
                        // in place beside the extracted entries.
                        ZipFile.ExtractToDirectory(binaryPath, extractPath);
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("Error occurred while extracting embedded resource.", ex);
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void ExecuteInstaller(string fileName, string arguments, List<string> predefinedArguments)
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.FileName = fileName;
                processStartInfo.Verb = "runas";
                processStartInfo.Arguments = arguments;

                // List.Contains matches a whole element, so only an entry equal to "location" adds
                // the option, and a null list skips it. Example: arguments /a with directory C:\w
                // become: /a "--location=C:\w"
                if (predefinedArguments?.Contains("location") == true)
                {
                    string deploymentManagerLocation = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                    processStartInfo.Arguments = $"{processStartInfo.Arguments} \"--location={deploymentManagerLocation}\" ";
                }

                using (Process process = Process.Start(processStartInfo))
                {
                    // Blocks with no timeout until the child exits; the null check covers
                    // Process.Start returning no process.
                    process?.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("Error occurred while starting process : " + fileName, ex);
            }
        }
    }
}
