/*
 * Runs the deployment manager against the msiexec and powershell commands from the repository's
 * stubs folder, and checks the cabinet extractor. Each install test calls UseStandIns first and
 * then reads back what msiexec wrote to the file named by MSIEXEC_LOG. Every call picks a log path
 * in a new folder, so a missing file means msiexec never ran. NewFolder, Run and ReadShared come
 * from LibraryTests.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Torritix.Services.SupportAssist.DeploymentManager;
using Torritix.SupportAssist.Client.DeploymentPackageManager.Models;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.CabLib;
using Xunit;
using static SupportAssist.Tests.LibraryTests;
using Manager = Torritix.SupportAssist.Client.DeploymentManager.DeploymentManager;

namespace SupportAssist.Tests
{
    public class DeploymentManagerTests
    {
        internal static readonly string RepositoryRoot = FindRepositoryRoot();

        private static string FindRepositoryRoot()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries one folder at a time. If no folder holds
            // SupportAssist.sln, GetDirectoryName returns null at the root and the next
            // Path.Combine throws, so every test in this class fails at type initialization.
            while (!File.Exists(Path.Combine(folder, "SupportAssist.sln")))
            {
                folder = Path.GetDirectoryName(folder);
            }

            return folder;
        }

        /// <summary>Puts the msiexec and powershell stand-ins on the PATH and gives msiexec a fresh log.</summary>
        internal static string UseStandIns()
        {
            var stubs = Path.Combine(RepositoryRoot, "stubs");
            var path = Environment.GetEnvironmentVariable("PATH");
            // The prefix check keeps repeated calls from stacking the folder onto PATH again.
            // Putting it first makes its msiexec and powershell win over any others on the PATH.
            if (!path.StartsWith(stubs))
            {
                Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
            }

            var msiLog = Path.Combine(NewFolder(), "msiexec.log");
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", msiLog);
            return msiLog;
        }

        /// <summary>
        /// The casts assume that log4net's first root appender is a FileAppender; otherwise, or
        /// when the root has no appenders, this throws.
        /// </summary>
        private static string LogFile => ((log4net.Appender.FileAppender)((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders[0]).File;

        [Fact]
        public void Program_InstallsEmbeddedMsiWithItsArguments_LogsStatus_AndCleansUp()
        {
            var msiLog = UseStandIns();
            // Length of the log before the run, or 0 when it does not exist yet, so the Substring
            // below checks only the lines added after this point.
            var logStart = File.Exists(LogFile) ? ReadShared(LogFile).Length : 0;

            // By the expected msiexec line, TRANSFORMS passes as given, and deploymentkey and
            // Source come out upper-cased with their values unchanged. The space in "/tmp/My
            // Folder" stays unquoted, and --location never reaches msiexec.
            var exitCode = Program.Main(["TRANSFORMS=custom.mst", "deploymentkey=abc123", "Source=/tmp/My Folder", "--location=/opt/wrapper"]);

            // The catalog server's port is closed: the runtime fails, the agent is still installed.
            Assert.Equal((int)EErrorCode.DotNetRuntimeInstallFailed, exitCode);
            var msi = Path.Combine(Path.GetTempPath(), "SupportAssistAgent.msi");
            Assert.Equal($"msiexec install {msi} TRANSFORMS=custom.mst DEPLOYMENTKEY=abc123 SOURCE=/tmp/My Folder", File.ReadAllText(msiLog).Trim());
            Assert.False(File.Exists(msi));

            // The log since logStart must hold the lines for statuses 2 and 0, and 999, a code
            // with no text of its own, must give the unknown-status line.
            new Manager().LogInstallerStatus(999);
            var log = ReadShared(LogFile).Substring(logStart);
            Assert.Contains("2: The .NET Desktop Runtime could not be installed", log);
            Assert.Contains("0: SupportAssist installed successfully", log);
            Assert.Contains("999: Unknown installer status", log);
        }

        [Fact]
        public void InstallSupportAssist_SendsTransformOnlyWithKey_AndFailsOnMissingPackage()
        {
            var msiLog = UseStandIns();
            var msi = Path.Combine(NewFolder(), "agent.msi");
            File.WriteAllText(msi, "package");
            var manager = new Manager();

            // A key of only whitespace counts as no key: the call still succeeds, but msiexec gets
            // only the package path and not the transform.
            Assert.True(manager.InstallSupportAssist(msi, "custom.mst", " "));
            Assert.Equal($"msiexec install {msi}", File.ReadAllText(msiLog).Trim());
            Assert.False(manager.InstallSupportAssist(msi + ".missing", "custom.mst", "abc123"));
        }

        [Fact]
        public void UnInstallOlderVersions_RemovesOnlyTheConsumerInstall()
        {
            var msiLog = UseStandIns();
            var packages = Path.Combine(NewFolder(), "appx.txt");
            File.WriteAllLines(packages, ["Torritix.SupportAssist_4.3.0_x64", "Contoso.Other_1.0_x64"]);
            Environment.SetEnvironmentVariable("APPX_PACKAGES_FILE", packages);
            // A random braced product code keeps this entry apart from any real one, and the
            // expected uninstall line must repeat it exactly.
            var productCode = Guid.NewGuid().ToString("B");
            var uninstallEntry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productCode;
            var hklm = new RegistryUtility().GetBaseRegistryValue();
            using (var entry = hklm.CreateSubKey(uninstallEntry))
            {
                entry.SetValue("DisplayName", "Torritix SupportAssist");
            }

            try
            {
                using (var agent = hklm.CreateSubKey(@"SOFTWARE\TORRITIX\SupportAssistAgent"))
                {
                    agent.SetValue("Type", "Commercial");
                }

                // A Commercial install must be left alone, so the msiexec log may not even be
                // created.
                new Manager().UnInstallSupportAssistOlderVersions();
                Assert.False(File.Exists(msiLog));

                using (var agent = hklm.CreateSubKey(@"SOFTWARE\TORRITIX\SupportAssistAgent"))
                {
                    agent.SetValue("Type", "Consumer");
                }

                // As Consumer, the product registered above must be uninstalled and the Torritix
                // line dropped from the package list, leaving the other package.
                new Manager().UnInstallSupportAssistOlderVersions();
                Assert.Equal($"msiexec uninstall {productCode}", File.ReadAllText(msiLog).Trim());
                Assert.Equal(["Contoso.Other_1.0_x64"], File.ReadAllLines(packages));
            }
            finally
            {
                hklm.DeleteSubKeyTree(@"SOFTWARE\TORRITIX", false);
                hklm.DeleteSubKeyTree(uninstallEntry, false);
            }
        }

        [Fact]
        public void CabExtractor_ExtractsMsZipCabinet_WithTheCatalog()
        {
            var folder = NewFolder();
            // A fixed seed keeps the text the same on every run. 40000 words of 4 or 5 letters
            // plus spaces come to about 232,000 characters, which needs at least eight 32 KiB
            // MSZIP blocks.
            var random = new Random(7);
            var words = new[] { "alpha", "beta", "gamma", "delta", "omega" };
            var big = string.Join(" ", Enumerable.Range(0, 40000).Select(_ => words[random.Next(words.Length)]));
            File.WriteAllText(Path.Combine(folder, "big.txt"), big);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "DeploymentPackageManagerCatalog.xml"),
                "<DeploymentCatalog><SoftwareAddOns><Product><ID>Other</ID></Product><Product><ID>DotnetDesktopRuntime</ID><VersionString>8.0.11</VersionString>"
                + "<DownloadURL>https://download.microsoft.com/runtime.exe</DownloadURL><DownloadFileName>x64/runtime.exe</DownloadFileName></Product></SoftwareAddOns></DeploymentCatalog>");
            // gcab -c creates the cabinet and -z compresses it with MSZIP. The sub path is stored,
            // so extraction must recreate that folder.
            Run("sh", $"-c \"cd {folder} && gcab -c -z catalog.cab big.txt sub/DeploymentPackageManagerCatalog.xml\"");

            var extracted = Path.Combine(folder, "extracted");
            Assert.True(new CabExtractor(Path.Combine(folder, "catalog.cab")).ExtractCabFilesWithPath(extracted));
            Assert.Equal(big, File.ReadAllText(Path.Combine(extracted, "big.txt")));

            Assert.True(File.ReadAllText(Path.Combine(extracted, "sub", "DeploymentPackageManagerCatalog.xml")).TryXmlDeserialize(out DeploymentCatalog catalog));
            var runtime = catalog.SoftwareAddOns.Product[1];
            Assert.Equal(("DotnetDesktopRuntime", "8.0.11", "x64/runtime.exe"), (runtime.ID, runtime.VersionString, runtime.DownloadFileName));

            Assert.False(new CabExtractor(Path.Combine(folder, "big.txt")).ExtractCabFilesWithPath(extracted));
        }

        [Fact]
        public void CabExtractor_ResolvesMsZipMatchesIntoThePreviousBlock()
        {
            var folder = NewFolder();
            var text = Encoding.ASCII.GetBytes("0123456789abcdef");
            var firstBlock = new MemoryStream();
            // leaveOpen lets ToArray run after the DeflateStream is disposed, and disposing is
            // what writes the final deflate block.
            using (var deflate = new DeflateStream(firstBlock, CompressionMode.Compress, true))
            {
                deflate.Write(text, 0, text.Length);
            }

            // One fixed-Huffman match of length 16 at distance 16: the whole first block again.
            var secondBlock = new byte[] { 0x43, 0xE7, 0x03, 0x00 };
            var name = Encoding.ASCII.GetBytes("twice.txt\0");
            using (var cab = new BinaryWriter(File.Create(Path.Combine(folder, "twice.cab"))))
            {
                // Header (files at 44), one folder (data at 44 + 16 + name, two MSZIP blocks), one file of 32 bytes.
                cab.Write(Encoding.ASCII.GetBytes("MSCF"));
                Array.ForEach(new[] { 0, 0, 0, 44, 0 }, cab.Write);
                cab.Write(new byte[] { 3, 1, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0 });
                // The data starts at 70 (44 + 16 + the 10-byte name). 0x00010002, written
                // little-endian, splits into two 16-bit fields: 2 data blocks and compression type
                // 1, MSZIP. The file entry gives 32 bytes at folder offset 0.
                Array.ForEach(new[] { 44 + 16 + name.Length, 0x00010002, 32, 0, 0, 0 }, cab.Write);
                cab.Write(name);
                foreach (var block in new[] { firstBlock.ToArray(), secondBlock })
                {
                    // Each block gets a zero checksum, which the format treats as unset, then a
                    // compressed size that includes the two "CK" bytes, then 16 uncompressed
                    // bytes.
                    cab.Write(0);
                    cab.Write((ushort)(block.Length + 2));
                    cab.Write((ushort)16);
                    cab.Write(Encoding.ASCII.GetBytes("CK"));
                    cab.Write(block);
                }
            }

            // Passes only if the first block's output stays as history for the second block's
            // match, so the file holds the 16 characters twice: the 32 bytes its entry declares.
            Assert.True(new CabExtractor(Path.Combine(folder, "twice.cab")).ExtractCabFilesWithPath(folder));
            Assert.Equal("0123456789abcdef0123456789abcdef", File.ReadAllText(Path.Combine(folder, "twice.txt")));
        }
    }
}
