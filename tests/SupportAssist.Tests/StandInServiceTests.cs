/*
 * Checks WmiSmBios and file-signature trust with data made on the spot. One part is a minimal
 * SMBIOS table, written to a temp file named by SMBIOS_TABLE_PATH, which the System.Management
 * classes in the stubs folder read. The other is a set of copies of
 * SupportAssistInstallerWrapper.exe, signed with osslsigncode by certificates from a test CA that
 * WINTRUST_CAFILE points to.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;
using static SupportAssist.Tests.LibraryTests;

namespace SupportAssist.Tests
{
    public class StandInServiceTests
    {
        private static string WriteSmBiosTable(string serialNumber)
        {
            var table = Path.Combine(NewFolder(), "DMI");
            // A base-board structure 8 bytes long whose last four bytes number its strings, so the
            // serial is string 4. A double NUL ends the string set, and the end-of-table structure
            // follows.
            var baseBoard = new byte[] { 2, 8, 0x10, 0x00, 1, 2, 3, 4 }
                .Concat(Encoding.ASCII.GetBytes($"Torritix\0Board\0A00\0{serialNumber}\0\0"));
            var endOfTable = new byte[] { 127, 4, 0x11, 0x00, 0, 0 };
            File.WriteAllBytes(table, baseBoard.Concat(endOfTable).ToArray());
            return table;
        }

        [Fact]
        public void ServiceTag_IsTheSecondPartOfTheBaseBoardSerial()
        {
            Environment.SetEnvironmentVariable("SMBIOS_TABLE_PATH", WriteSmBiosTable("/ABC1234/CN0012345/"));
            // The service tag is the second '/'-separated part, since the first is empty; a serial
            // without slashes gives null.
            Assert.Equal("ABC1234", new WmiSmBios().GetSystemServiceTag());

            Environment.SetEnvironmentVariable("SMBIOS_TABLE_PATH", WriteSmBiosTable("ABC1234"));
            Assert.Null(new WmiSmBios().GetSystemServiceTag());

            Environment.SetEnvironmentVariable("SMBIOS_TABLE_PATH", WriteSmBiosTable("/ABC1234/") + ".missing");
            // A missing table must make the constructor itself throw ManagementException.
            Assert.Throws<System.Management.ManagementException>(() => new WmiSmBios());
        }

        [Fact]
        public void FileSignature_IsTrustedOnlyWhenSignedByAListedSubject()
        {
            var folder = NewFolder();
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=TestRoot -addext basicConstraints=critical,CA:TRUE -keyout {folder}/ca.key -out {folder}/ca.pem");
            var unsigned = Path.Combine(folder, "unsigned.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SupportAssistInstallerWrapper.exe"), unsigned);
            foreach (var signer in new[] { "Torritix Inc.", "Contoso Ltd", "Torritix Inc. Imitation" })
            {
                // The file name comes from the signer; for example, "Torritix Inc." becomes
                // TorritixInc.exe.
                var name = signer.Replace(" ", "").Replace(".", "");
                Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj \"/CN={signer}\" -CA {folder}/ca.pem -CAkey {folder}/ca.key "
                    + $"-addext extendedKeyUsage=codeSigning -addext keyUsage=digitalSignature -keyout {folder}/{name}.key -out {folder}/{name}.pem");
                Run("osslsigncode", $"sign -certs {folder}/{name}.pem -key {folder}/{name}.key -in {unsigned} -out {folder}/{name}.exe");
            }

            Environment.SetEnvironmentVariable("WINTRUST_CAFILE", Path.Combine(folder, "ca.pem"));
            var utility = new CertificateUtility();
            Assert.True(utility.ValidateFileCertificate(Path.Combine(folder, "TorritixInc.exe")));
            Assert.False(utility.ValidateFileCertificate(unsigned));
            // Contoso's signature chains to the trusted CA, so the file counts as trusted, yet its
            // signer is not a listed subject.
            Assert.True(utility.IsExecutableFileTrusted(Path.Combine(folder, "ContosoLtd.exe")));
            Assert.False(utility.ValidateFileCertificate(Path.Combine(folder, "ContosoLtd.exe")));
            // A name that only begins with a listed subject is another signer.
            Assert.False(utility.ValidateFileCertificate(Path.Combine(folder, "TorritixIncImitation.exe")));
        }
    }
}
