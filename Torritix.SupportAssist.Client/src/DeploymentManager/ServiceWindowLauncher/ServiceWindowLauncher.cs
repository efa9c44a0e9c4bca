namespace Torritix.Services.SupportAssist.DeploymentManager.ServiceWindowLauncher
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Security.Principal;

    /// <summary>
    /// Starts processes and gets the identity of the user at the console.
    /// </summary>
    public class ServiceWindowLauncher
    {
        private const uint NoConsoleSession = 0xFFFFFFFF;

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Starts a process hidden and waits for it.
        /// </summary>
        /// <param name="fileName">The file to run</param>
        /// <param name="arguments">Its arguments</param>
        /// <returns>The exit code of the process</returns>
        public int StartProcess(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Gets the identity of the user logged on at the console.
        /// </summary>
        /// <param name="isLoginRequired">Whether a logged-on user is required</param>
        /// <returns>The user's identity; the current identity when nobody is logged on and no login is
        /// required; null when a login is required and nobody is logged on, or the calls fail</returns>
        public WindowsIdentity GetImpersonatedIdentity(bool isLoginRequired)
        {
            try
            {
                var sessionId = WTSGetActiveConsoleSessionId();
                if (sessionId != NoConsoleSession && WTSQueryUserToken(sessionId, out var token))
                {
                    try
                    {
                        return new WindowsIdentity(token);
                    }
                    finally
                    {
                        CloseHandle(token);
                    }
                }

                return isLoginRequired ? null : WindowsIdentity.GetCurrent();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
