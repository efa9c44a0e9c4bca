namespace Torritix.SupportAssist.Client.SecurityHelper
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// To Handle Hash Operations.
    /// </summary>
    public static class HashUtility
    {
        /// <summary>
        /// Get Hash Value against file.
        /// </summary>
        /// <param name="fileName">A file Path.</param>
        /// <returns>A string representing the hash Value .</returns>
        public static string GetHashFromFile(string fileName)
        {
            // A missing file returns null, not an empty string.
            string hashValue = null;
            if (File.Exists(fileName))
            {
                using (var sha = SHA256.Create())
                {
                    // Open and read errors, such as a locked file, are not caught here.
                    using (var bufferedStream = new BufferedStream(File.OpenRead(fileName)))
                    {
                        // Upper-case hex without separators, always 64 characters.
                        hashValue = BitConverter.ToString(sha.ComputeHash(bufferedStream)).Replace("-", string.Empty); 
                    }                   
                }
            }

            return hashValue;
        }

        /// <summary>
        /// Gets the hash value from string.
        /// </summary>
        /// <param name="value">To Get HHas Value.</param>
        /// <returns>The Hash Value against the string.</returns>
        public static string GetHashFromString(string value)
        {
            StringBuilder hashValue = new StringBuilder();
            try
            {
                using (SHA256 mySHA256 = SHA256.Create())
                {
                    var bytes = mySHA256.ComputeHash(Encoding.UTF8.GetBytes(value));
                    // Each byte is appended as decimal with no padding or separator. For example,
                    // bytes 5 and 200 give "5200". Length varies from 32 to 96 characters, and the
                    // format differs from GetHashFromFile.
                    bytes.ToList().ForEach((x) => hashValue.Append(x));                    
                    return hashValue.ToString();
                }
            }
            catch (Exception)
            {
                // A null value throws inside GetBytes and ends up here.
                return string.Empty;
            }
        }
    }
}
