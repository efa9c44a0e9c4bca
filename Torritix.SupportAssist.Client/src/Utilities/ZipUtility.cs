using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary> 
    /// Utility class to compress folders into a zip file 
    /// </summary>
    public static class ZipUtility
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(ZipUtility));

        /// <summary>
        /// Keys match file extensions exactly, with case mattering, so ".XML" gets no content type.
        /// </summary>
        private static Dictionary<string, string> contentTypesByExtension = new Dictionary<string, string>
        {
            { ".xml", "text/xml" },
            { ".txt", "text/plain" },
            { ".rtf", "application/rtf" },
            { ".gif", "image/gif" },
            { ".jpeg", "image/jpeg" },
            { ".tiff", "image/tiff" },
            { ".pdf", "application/pdf" },
            { ".doc", "text/richtext" },
            { ".docx", "text/richtext" },
            { ".ppt", "text/richtext" },
            { ".xls", "text/richtext" }
        };

        /// <summary>
        /// Compresses a folder into a zip file
        /// </summary>
        /// <param name="rootDir">Folder to compress</param>
        /// <returns>Zip file path</returns>
        public static string CompressFolder(string rootDir)
        {
            string zipFolderPath = rootDir + ".zip";

            //Opening the package class to zip the files
            using (Package package = Package.Open(ExtensionUtility.ToSafeFileName(zipFolderPath), FileMode.Create))
            {
                //Obtaining all the files recursively in the specified folder and adding it to the package object for compression
                foreach (string fileName in DirectoryUtility.GetFiles(rootDir, "*.*", SearchOption.AllDirectories))
                {
                    //Replacing spaces from the file name
                    string modifiedFileName = fileName.Replace(' ', '_');

                    //Extracting the root dir from the file name
                    Uri relativeUri = new Uri(modifiedFileName.Substring(rootDir.Length), UriKind.Relative);

                    // An extension that is not in the table gives an empty content type.
                    string contentType = GetContentType(fileName);

                    //appending the current file to the zip file package
                    if (!package.PartExists(PackUriHelper.CreatePartUri(relativeUri)))
                    {
                        PackagePart packagePart = package.CreatePart(PackUriHelper.CreatePartUri(relativeUri), contentType, CompressionOption.Maximum);
                        byte[] fileBytes = FileUtility.GetByteStream(fileName);
                        // The whole file is loaded into memory before it is written to the part.
                        packagePart.GetStream().Write(fileBytes, 0, fileBytes.Length);
                    }
                }
            }

            return zipFolderPath;
        }

        /// <summary>
        /// Returns the content type of the given file.
        /// </summary>
        /// <param name="fileName">The name of the file whose content type is required.</param>
        /// <returns>Content type of the file.</returns>
        public static string GetContentType(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            string fileExtension = Path.GetExtension(fileName);

            if (!string.IsNullOrEmpty(fileExtension) && contentTypesByExtension.TryGetValue(fileExtension, out string contentType))
                return contentType;
            else
                return string.Empty;
        }

        /// <summary>
        /// To gzip a file
        /// </summary>
        /// <param name="fileFullPath">Full path to the file</param>
        /// <returns>returns the gzip file path</returns>
        public static string GZipPackage(string fileFullPath)
        {            
            if (string.IsNullOrEmpty(fileFullPath))
                return string.Empty;

            FileInfo fileToCompress = new FileInfo(fileFullPath);
            // Any existing .gz file next to the source is overwritten.
            FileInfo zippedFile = new FileInfo(fileFullPath + ".gz");

            using (FileStream originalFileStream = fileToCompress.OpenRead())
            {
                using (FileStream compressedFileStream = zippedFile.Create())
                {
                    using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                    {
                        originalFileStream.CopyTo(compressionStream);
                    }
                }
            }

            return zippedFile.FullName;
        }

        /// <summary>
        /// To compress a file
        /// </summary>
        /// <param name="filePath">File name with path</param>
        /// <param name="rootDir">File Package location</param>
        /// <returns></returns>
        public static string CompressFile(string filePath, string rootDir)
        {
            // The time stamp goes down to the millisecond, and an existing package is never
            // reopened, so separate calls never add to each other's zip.
            string zipFolderPath = rootDir + "\\CustomerUpload_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".zip";

            //Opening the package class to zip the files
            using (Package package = Package.Open(ExtensionUtility.ToSafeFileName(zipFolderPath), FileMode.CreateNew))
            {
                //Replacing spaces from the file name
                string modifiedFileName = filePath.Replace(' ', '_');

                Uri relativeUri = new Uri(Path.GetFileName(modifiedFileName), UriKind.Relative);

                string contentType = GetContentType(filePath);

                PackagePart packagePart = package.CreatePart(PackUriHelper.CreatePartUri(relativeUri), contentType, CompressionOption.Maximum);
                byte[] fileBytes = FileUtility.GetByteStream(filePath);
                packagePart.GetStream().Write(fileBytes, 0, fileBytes.Length);
            }

            return zipFolderPath;
        }

        /// <summary>
        /// Validates and compress the directory.
        /// </summary>
        /// <param name="sourceDirectory">Source directory path to compress.</param>
        /// <param name="destinationFile">Path of the destination file.</param>
        /// <returns>Flag which indicates derivation state of the archive.</returns>
        public static bool CompressDirectory(string sourceDirectory, string destinationFile)
        {
            // Retries the whole zip up to 3 more times while creation or the reopen check fails.
            // The async result is waited on, with false as the fallback value.
            return RetryPolicyManager.ExecuteAsync<bool>(
                    () =>
                    {
                        try
                        {
                            // CreateFromDirectory throws if destinationFile already exists, so a
                            // file left there, by a failed attempt or before the call, is replaced.
                            if (File.Exists(destinationFile))
                                File.Delete(destinationFile);
                            ZipFile.CreateFromDirectory(sourceDirectory, destinationFile, CompressionLevel.Optimal, false);
                            // Reopening the archive checks that the written zip can be read back.
                            ZipFile.OpenRead(destinationFile).Dispose();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            logger.Error($"Failed to compress directory: {ex.Message}");
                            return false;
                        }
                    },
                        options =>
                        {
                            options.RetryWhen((isValid, retryCount) => { return !isValid; })
                                        .RetryAttempts(3);
                        }).GetAsyncResult<bool>(false);
        }

        /// <summary>
        /// Extracts the zip file to its parent directory
        /// </summary>
        /// <param name="sourceArchiveFileName">Source Path</param>
        /// <param name="destinationDirectoryName">Destination Path</param>
        /// <returns>Returns the extract state</returns>
        public static bool ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName)
        {
            // Only the destination is checked. A null, empty or invalid source path is left for
            // ZipFile to throw on.
            if (!String.IsNullOrEmpty(destinationDirectoryName) && destinationDirectoryName.IndexOfAny(Path.GetInvalidPathChars()) < 0)
            {
                ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationDirectoryName);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Extracts the file content from zip file
        /// </summary>
        /// <param name="zipFilePath">Zip File Path</param>
        /// <param name="fileName">File Name</param>
        /// <returns>Returns the file content</returns>
        public static StringBuilder ExtractFileContentFromZip(string zipFilePath, string fileName)
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (var zipFile = ZipFile.OpenRead(zipFilePath))
            {
                ZipArchiveEntry zipEntry = null;
                if (!String.IsNullOrEmpty(fileName))
                {
                    // Matches the entry's file name only, with case mattering. With duplicate
                    // names in different folders, the first entry wins.
                    zipEntry = zipFile.Entries.FirstOrDefault(x => x.Name.Equals(fileName));
                }
                if (zipEntry != null)
                {
                    using (var stream = zipEntry.Open())
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Lines are joined without their line breaks.
                            stringBuilder.Append(line);
                        }                        
                    }
                }
            }
            return stringBuilder;
        }
    }
}
