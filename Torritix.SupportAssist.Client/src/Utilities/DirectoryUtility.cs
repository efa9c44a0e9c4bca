using System.IO;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Directory helpers.
    /// </summary>
    public static class DirectoryUtility
    {
        /// <summary>
        /// Gets the files of a folder that match the pattern.
        /// </summary>
        /// <param name="path">Folder path</param>
        /// <param name="searchPattern">File name pattern</param>
        /// <param name="searchOption">Top folder only or all folders</param>
        /// <returns>File paths</returns>
        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }
    }
}
