using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Extension helpers for paths, tasks and versions.
    /// </summary>
    public static class ExtensionUtility
    {
        /// <summary>
        /// Replaces the characters that a file name may not hold in the file-name part of the path.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>The path with a safe file name, in the same folder</returns>
        public static string ToSafeFileName(this string path)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            var safeName = new string(Path.GetFileName(path).Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
            return Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, safeName);
        }

        /// <summary>
        /// Waits for the task and gives its result.
        /// </summary>
        /// <param name="task">The task</param>
        /// <param name="fallback">The value given when the task fails</param>
        /// <returns>The task's result, or the fallback</returns>
        public static T GetAsyncResult<T>(this Task<T> task, T fallback)
        {
            try
            {
                return task.GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        /// <summary>
        /// Reads a version from its text.
        /// </summary>
        /// <param name="version">Version text</param>
        /// <returns>The version, or a zero version when the text is not one</returns>
        public static Version ConvertStringToVersion(string version)
        {
            return Version.TryParse(version, out var result) ? result : new Version(0, 0);
        }
    }
}
