/*
 * Runs the built wrapper under mono in a child process and checks what it leaves behind: the
 * msiexec command line read back from the file named in MSIEXEC_LOG, any extract folders under the
 * temp folder, and entries in a per-run local event-log folder. RunWrapper sets the environment
 * and waits for exit, and each test makes its own folders with NewFolder first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using static SupportAssist.Tests.DeploymentManagerTests;
using static SupportAssist.Tests.LibraryTests;

namespace SupportAssist.Tests
{
    public class WrapperTests
    {
        private static readonly string WrapperFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Runs the built wrapper with mono as a user runs it, with the stand-ins, and gives its event-log folder.</summary>
        private static string RunWrapper(string tempFolder, string msiLog, params string[] args)
        {
            var eventLog = NewFolder();
            // Each argument is quoted and its backslashes doubled, so a trailing backslash is kept
            // as part of the value instead of escaping the closing quote.
            var startInfo = new ProcessStartInfo("mono", "SupportAssistInstallerWrapper.exe " + string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\") + "\"")))
            {
                UseShellExecute = false,
                WorkingDirectory = WrapperFolder
            };
            startInfo.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(WrapperFolder, "libkernel32.so");
            // The repository's stubs folder goes first on PATH, so a program there is found before
            // any of the same name.
            startInfo.EnvironmentVariables["PATH"] = Path.Combine(RepositoryRoot, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            startInfo.EnvironmentVariables["MSIEXEC_LOG"] = msiLog;
            startInfo.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLog;
            // TMPDIR points the wrapper's temp folder at one that the test chose and can inspect.
            startInfo.EnvironmentVariables["TMPDIR"] = tempFolder;
            // The catalog download goes to a closed port on this machine.
            startInfo.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:9";
            using (var process = Process.Start(startInfo))
            {
                // Waiting for exit means all files the wrapper writes exist before the asserts
                // read them.
                process.WaitForExit();
            }

            return eventLog;
        }

        [Fact]
        public void Wrapper_RunsTheDeploymentManagerWithItsArguments_AndCleansUp()
        {
            var temp = NewFolder();
            var msiLog = Path.Combine(NewFolder(), "msiexec.log");
            var source = Path.Combine(NewFolder(), "My Folder");

            // A folder with a space and a closing backslash stays one argument on its way.
            RunWrapper(temp, msiLog, "TRANSFORMS=custom.mst", "DEPLOYMENTKEY=abc123", "SOURCE=" + source, "INSTALLDIR=" + source + "\\");

            // The expected line has no INSTALLDIR, so that argument must not reach msiexec, while
            // SOURCE keeps its space.
            Assert.Equal($"msiexec install {Path.Combine(temp, "SupportAssistAgent.msi")} TRANSFORMS=custom.mst DEPLOYMENTKEY=abc123 SOURCE={source}", File.ReadAllText(msiLog).Trim());
            // No folder named as a GUID may remain in temp.
            Assert.DoesNotContain(Directory.GetDirectories(temp), folder => Guid.TryParse(Path.GetFileName(folder), out _));
        }

        [Fact]
        public void Wrapper_LogsAnErrorToTheEventLog_WhenItCannotUnpack()
        {
            // A temp folder that is a file: the extract folder cannot be made.
            var temp = Path.Combine(NewFolder(), "not-a-folder");
            File.WriteAllText(temp, "");
            var msiLog = Path.Combine(NewFolder(), "msiexec.log");

            var eventLog = RunWrapper(temp, msiLog);

            // No log file means msiexec never ran.
            Assert.False(File.Exists(msiLog));
            var entries = Directory.GetFiles(eventLog, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText);
            Assert.Contains(entries, entry => entry.Contains("Source: SupportAssist") && entry.Contains("Error occurred."));
        }
    }
}
