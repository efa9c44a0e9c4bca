/*
 * Tests the client library's logging, encryption, hashing, URL, domain and certificate checks, RSA
 * key parsing, retry policy, and XML and zip helpers. It also holds the NewFolder, Run and
 * ReadShared helpers that the other test classes import. The assembly attribute turns off parallel
 * runs because the tests share process-wide state: environment variables, the current directory,
 * the CurrentUser root store and the applicationSettings.json beside the test binaries. Any test
 * that writes that file deletes it again, so the others run under production settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.XmlSchemaDefinition.Generated;
using Xunit;
using WrapperXml = Torritix.SupportAssist.Client.SupportAssistInstallerWrapper.XmlExtensions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupportAssist.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Only this file, beside the test binaries, counts. The domain test also writes a DEV file
        /// into the current directory and still expects production behaviour.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationSettings.json");

        internal static string NewFolder()
        {
            // A 32-hex-digit GUID makes each folder unique; the tests never delete these folders.
            var folder = Path.Combine(Path.GetTempPath(), "sa-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string Run(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                // When the exit code is not 0, fails the calling test with the command line and
                // its combined stdout and stderr.
                Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + output);
                return output;
            }
        }

        internal static string ReadShared(string path)
        {
            // Sharing ReadWrite lets the read succeed while the logger still holds the file open
            // for writing, which File.ReadAllText's read-only sharing would refuse.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void Logger_WritesToGivenFile_ButNotSensitiveMessages()
        {
            var logFile = Path.Combine(NewFolder(), "client.log");
            var logger = LogManager.GetLogger("LibraryTests", logFile);
            logger.Info("plain message reaches the file");
            // The test expects this whole entry to stay out of the file, checked by the absence of
            // its digits.
            logger.Error("the password is 1234");

            var text = ReadShared(logFile);
            Assert.Contains("plain message reaches the file", text);
            Assert.DoesNotContain("1234", text);
        }

        [Fact]
        public void Encryption_RoundTrips_AndRejectsBadInput()
        {
            var crypto = new EncryptionDecryption();
            var key = "0123456789abcdef0123456789abcdef";

            var cipher = crypto.EncryptString("secret text", key);
            Assert.Equal("secret text", crypto.DecryptString(cipher, key));
            var userCipher = crypto.EncryptString("secret text", key, "user");
            Assert.Equal("secret text", crypto.DecryptString(userCipher, key, "user"));

            var bytes = Convert.FromBase64String(cipher);
            // Flipping the last byte must make decryption return null rather than throw or give
            // altered text.
            bytes[bytes.Length - 1] ^= 0xFF;
            Assert.Null(crypto.DecryptString(Convert.ToBase64String(bytes), key));
            Assert.Null(crypto.DecryptString(cipher, "short key"));
            Assert.Null(crypto.EncryptString("secret text", "short key"));
            bytes = Convert.FromBase64String(cipher);
            // The first byte is the layout flag, and an unknown value such as 9 must give null.
            bytes[0] = 9;
            Assert.Null(crypto.DecryptString(Convert.ToBase64String(bytes), key));

            // The SHA-1 layout: flag | IV | SHA-1 of the block | block.
            bytes = Convert.FromBase64String(cipher);
            // The block starts at 49 because the default layout has 1 flag byte, 16 IV bytes and a
            // 32-byte field before it. Take(17) carries the flag and IV over unchanged.
            var block = bytes.Skip(49).ToArray();
            var sha1Cipher = bytes.Take(17).Concat(SHA1.Create().ComputeHash(block)).Concat(block).ToArray();
            Assert.Equal("secret text", crypto.DecryptStringUsingSHA1(Convert.ToBase64String(sha1Cipher), key));
            // Index 20 falls inside the 20-byte SHA-1 (indexes 17 to 36), so the hash no longer
            // matches and null is expected.
            sha1Cipher[20] ^= 0xFF;
            Assert.Null(crypto.DecryptStringUsingSHA1(Convert.ToBase64String(sha1Cipher), key));

            var randomKey = crypto.GenerateRandomSecureKey();
            // The key is 24 random bytes, 32 characters in Base64, and two calls must differ.
            Assert.Equal(24, Convert.FromBase64String(randomKey).Length);
            Assert.NotEqual(randomKey, crypto.GenerateRandomSecureKey());
        }

        [Fact]
        public void Hashing_OfFileAndString()
        {
            var file = Path.Combine(NewFolder(), "data.txt");
            File.WriteAllText(file, "abc");
            // The expected value is the standard SHA-256 test vector for "abc" in upper-case hex;
            // a missing file gives null.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", HashUtility.GetHashFromFile(file));
            Assert.Null(HashUtility.GetHashFromFile(file + ".missing"));
            // The string hash joins the digest bytes as decimal numbers with no separator, so the
            // first byte, 0xBA, appears as "186", unlike the hex file hash.
            Assert.Equal(string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("abc")).Select(b => b.ToString())), HashUtility.GetHashFromString("abc"));
        }

        [Fact]
        public void UrlAndDomainChecks()
        {
            var utility = new CertificateUtility();
            Assert.True(utility.IsValidUrl("https://downloads.torritix.com/catalog.cab"));
            Assert.False(utility.IsValidUrl("http://downloads.torritix.com/catalog.cab"));
            Assert.False(utility.IsValidUrl("https://downloads.example.org/catalog.cab"));
            Assert.False(utility.IsValidUrl("not a url"));
            // The partner domain is trusted only outside production, which the application's own settings file declares.
            Assert.False(utility.ValidateDomain("https://a.partnerhub.example/"));
            var workingFolder = Environment.CurrentDirectory;
            // Moving to a fresh current directory with its own DEV file must change nothing; only
            // the file at SettingsFile switches the domain check.
            Environment.CurrentDirectory = NewFolder();
            File.WriteAllText("applicationSettings.json", "{\"Build\":\"DEV\"}");
            try
            {
                Assert.False(utility.ValidateDomain("https://a.partnerhub.example/"));
                File.WriteAllText(SettingsFile, "{\"Build\":\"DEV\"}");
                Assert.True(utility.ValidateDomain("https://a.partnerhub.example/"));
            }
            finally
            {
                Environment.CurrentDirectory = workingFolder;
                File.Delete(SettingsFile);
            }
        }

        [Fact]
        public void ServerCertificate_NameAndChainChecks()
        {
            var folder = NewFolder();
            // A self-signed CA valid for two days. The server certificate below is issued by it,
            // with common name portal.example.org and DNS name api.torritix.com.
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=TestRoot -addext basicConstraints=critical,CA:TRUE -keyout {folder}/ca.key -out {folder}/ca.pem");
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=portal.example.org -addext subjectAltName=DNS:api.torritix.com -CA {folder}/ca.pem -CAkey {folder}/ca.key -keyout {folder}/server.key -out {folder}/server.pem");
            var certificate = new X509Certificate2(Path.Combine(folder, "server.pem"));

            // The common name fails the list but the subject alternative name passes.
            Assert.True(new ValidateCnName().ValidateSubject(certificate, [".torritix.com"]));
            Assert.False(new ValidateCnName().ValidateSubject(certificate, [".microsoft.com"]));
            // Although "api.torritix.com" ends with "pi.torritix.com", the test expects false, so
            // a plain ends-with comparison would not pass. A null list must throw.
            Assert.False(new ValidateCnName().ValidateSubject(certificate, ["pi.torritix.com"]));
            Assert.Throws<ArgumentNullException>(() => new ValidateCnName().ValidateSubject(certificate, null));

            var utility = new CertificateUtility();
            var root = new X509Certificate2(Path.Combine(folder, "ca.pem"));
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // Adding the CA to the current user's root store lets the chain build; the finally
                // block removes it along with the DEV settings file.
                store.Add(root);
                try
                {
                    // In production the chain must verify with its revocation check, which no CRL answers here.
                    Assert.False(utility.ValidateUrlCertificate(certificate, SslPolicyErrors.None));
                    File.WriteAllText(SettingsFile, "{\"Build\":\"DEV\"}");
                    Assert.True(utility.ValidateUrlCertificate(certificate, SslPolicyErrors.None));
                    // Even outside production, a subject list the certificate does not match
                    // (tal.example.org against portal.example.org) must fail, and so must any
                    // SslPolicyErrors value other than None.
                    Assert.False(utility.ValidateUrlCertificate(certificate, SslPolicyErrors.None, ["tal.example.org"]));
                    Assert.False(utility.ValidateUrlCertificate(certificate, SslPolicyErrors.RemoteCertificateNameMismatch));
                    Assert.False(utility.ValidateUrlCertificate(certificate, SslPolicyErrors.None, [".microsoft.com"]));
                }
                finally
                {
                    store.Remove(root);
                    File.Delete(SettingsFile);
                }
            }
        }

        [Fact]
        public void RsaKeyXmlParts()
        {
            var xml = RSA.Create().ToXmlString(false);
            var utility = new CertificateUtility();
            // "AQAB" is the Base64 of the usual exponent 65537. Empty or malformed XML must give
            // an empty string, not an exception.
            Assert.Equal("AQAB", utility.GetExponent(xml));
            Assert.Contains("<Modulus>" + utility.GetModulus(xml) + "</Modulus>", xml);
            Assert.Equal(string.Empty, utility.GetModulus(""));
            Assert.Equal(string.Empty, utility.GetExponent("<not xml"));
        }

        [Fact]
        public async System.Threading.Tasks.Task RetryPolicy_RetriesWhileConditionHolds_AndStopsAtCount()
        {
            var calls = 0;
            // RetryAttempts counts retries after the first call: calls 1 and 2 meet value < 3 and
            // are retried, and call 3 ends the run with 3. TimeSpan.Zero keeps the test from
            // waiting.
            var result = await RetryPolicyManager.ExecuteAsync(() => ++calls, o => { o.RetryWhen((value, _) => value < 3).RetryAttempts(5).RetryInterval = TimeSpan.Zero; });
            Assert.Equal(3, result);

            calls = 0;
            // With a condition that always holds, two retries mean three calls in all, so the
            // result is 3.
            result = await RetryPolicyManager.ExecuteAsync(() => ++calls, o => { o.RetryWhen((value, _) => true).RetryAttempts(2).RetryInterval = TimeSpan.Zero; });
            Assert.Equal(3, result);

            // A failed pre-retry handler uses up the attempt and keeps the earlier output.
            calls = 0;
            result = await RetryPolicyManager.ExecuteAsync(() => ++calls, o =>
            {
                o.RetryWhen((value, _) => true).RetryAttempts(2).RetryInterval = TimeSpan.Zero;
                // Call 1 gives 1. Retry 1's pre-handler returns false, so no call is made. Retry
                // 2's returns true: call 2 gives 2 and the post-handler makes it 20, with only two
                // calls in all.
                o.PreRetryHandler = (value, count) => count != 1;
                o.PostRetryHandler = (value, count) => value * 10;
            });
            Assert.Equal(20, result);
            Assert.Equal(2, calls);
        }

        [Fact]
        public void Xml_SerializesDeserializesAndReadsSoap()
        {
            var item = new DCSA_Summary_LogSoftware_InventoryUpdate { Name = "Agent", Publisher = "Torritix", Index = "3" };
            // With both flags true, the test expects neither namespace declarations nor an XML
            // declaration in the output.
            var xml = item.ToSerializedXml(requiredXmlNamespace: true, requiredXmlDeclaration: true);
            Assert.DoesNotContain("xmlns", xml);
            Assert.DoesNotContain("<?xml", xml);

            Assert.True(xml.TryXmlDeserialize(out DCSA_Summary_LogSoftware_InventoryUpdate copy));
            Assert.Equal("Torritix", copy.Publisher);
            // Repeated parsing reuses one serializer rather than loading a new assembly each time.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Length;
            for (var i = 0; i < 20; i++)
            {
                xml.TryXmlDeserialize(out copy);
            }
            // Twenty parses may add at most four assemblies, which would not hold if each parse
            // generated a serializer assembly.
            Assert.True(AppDomain.CurrentDomain.GetAssemblies().Length < assemblies + 5);
            Assert.False("<broken".TryXmlDeserialize(out copy));
            // A failed parse must also leave the out value null.
            Assert.Null(copy);

            var soap = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                + "<DCSA_Summary_LogSoftware_InventoryUpdate xmlns=\"urn:inventory\"><Name>Agent</Name></DCSA_Summary_LogSoftware_InventoryUpdate>"
                + "</s:Body></s:Envelope>";
            // The body element carries its own default namespace and must still bind to the type;
            // an envelope without a Body fails.
            Assert.True(soap.TryParseSoapEnvelope(out copy));
            Assert.Equal("Agent", copy.Name);
            Assert.False("<s:Envelope/>".TryParseSoapEnvelope(out copy));
            // Both default and prefixed xmlns declarations are removed, while other attributes
            // keep their quote style.
            Assert.Equal("<a><b x='1'/></a>", XmlExtensions.RemoveXmlNamespaces("<a xmlns='urn:a'><b xmlns:p=\"urn:p\" x='1'/></a>"));

            Assert.True(WrapperXml.TryXmlDeserialize(xml, out DCSA_Summary_LogSoftware_InventoryUpdate wrapperCopy));
            Assert.Equal("Agent", wrapperCopy.Name);
            Assert.False(WrapperXml.TryXmlDeserialize("<broken", out wrapperCopy));
        }

        [Fact]
        public void ZipHelpers()
        {
            var root = NewFolder();
            var source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a b.txt"), "line one\nline two");
            File.WriteAllText(Path.Combine(source, "sub", "c.xml"), "<c/>");

            var package = ZipUtility.CompressFolder(source);
            var extracted = Path.Combine(root, "extracted");
            Assert.True(ZipUtility.ExtractToDirectory(package, extracted));
            // The space in "a b.txt" comes back as an underscore, and the sub folder is kept.
            Assert.Equal("line one\nline two", File.ReadAllText(Path.Combine(extracted, "a_b.txt")));
            Assert.True(File.Exists(Path.Combine(extracted, "sub", "c.xml")));
            // Reading a single entry drops the newline. The lookup is case-sensitive, so "A_B.txt"
            // yields empty content, and an empty target folder makes extraction return false.
            Assert.Equal("line oneline two", ZipUtility.ExtractFileContentFromZip(package, "a_b.txt").ToString());
            Assert.Equal("", ZipUtility.ExtractFileContentFromZip(package, "A_B.txt").ToString());
            Assert.False(ZipUtility.ExtractToDirectory(package, ""));

            var single = ZipUtility.CompressFile(Path.Combine(source, "sub", "c.xml"), root);
            Assert.Equal("<c/>", ZipUtility.ExtractFileContentFromZip(single, "c.xml").ToString());

            var gzip = ZipUtility.GZipPackage(Path.Combine(source, "sub", "c.xml"));
            using (var stream = new System.IO.Compression.GZipStream(File.OpenRead(gzip), System.IO.Compression.CompressionMode.Decompress))
            {
                Assert.Equal("<c/>", new StreamReader(stream).ReadToEnd());
            }
            Assert.Equal(string.Empty, ZipUtility.GZipPackage(""));

            var archive = Path.Combine(root, "dir.zip");
            Assert.True(ZipUtility.CompressDirectory(source, archive));
            // c.xml sits under sub in the source but must be found by its bare name.
            Assert.True(ZipUtility.ExtractFileContentFromZip(archive, "c.xml").ToString() == "<c/>");

            Assert.Equal("text/xml", ZipUtility.GetContentType("a.xml"));
            // Extension matching is case-sensitive, so .XML gets no content type; null throws
            // ArgumentNullException.
            Assert.Equal(string.Empty, ZipUtility.GetContentType("a.XML"));
            Assert.Throws<ArgumentNullException>(() => ZipUtility.GetContentType(null));
        }
    }
}
