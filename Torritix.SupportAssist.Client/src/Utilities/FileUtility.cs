using System.IO;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// Gets the bytes of a file.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>The file's bytes</returns>
        public static byte[] GetByteStream(string path)
        {
            return File.ReadAllBytes(path);
        }
    }
}
