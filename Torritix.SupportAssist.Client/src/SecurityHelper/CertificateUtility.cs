namespace Torritix.SupportAssist.Client.SecurityHelper
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Security;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Text.Json;
    using System.Xml.Linq;

    /// <summary>
    /// Checks file signatures, HTTPS URLs against domain lists, and server certificates against
    /// allowed names. Which lists apply depends on IsProdEnvironment.
    /// </summary>
    public class CertificateUtility : ICertificateUtility
    {
        private const int WTD_UI_NONE = 2; // No UI
        private const int WTD_REVOKE_NONE = 0;
        private const int WTD_CHOICE_FILE = 1; // Selects by File

        /// <summary>
        /// Returns 0 only when the file's signature verifies under the given action. Any other
        /// value is treated as untrusted.
        /// </summary>
        [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust")]
        private static extern int WinVerifyTrust(IntPtr hwnd, [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        /// <summary>
        /// Action GUID for the generic Authenticode verification policy.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        /// <summary>
        /// Compared exactly and case-sensitively with the signer's simple name. That is why the
        /// name appears both with and without the trailing dot.
        /// </summary>
        private static readonly List<string> microsoftAndTorritixCertificateSubject = new List<string>()
                                                               {  
                                                                 "Microsoft Corporation",
                                                                 "Torritix Inc.",
                                                                 "Torritix Inc",
                                                                 "Torritix Technologies Inc.",
                                                               };

        // Domain list for the non production environment.
        private static List<string> nonProductionDomainList = new List<string>()
        {
            ".torritix.com",
            ".torritix.ca",
            ".torritix.com.mx",
            ".torritix.com.br",
            ".torritix.com.pr",
            ".torritix.com.ar",
            ".partnerhub.example",
            ".microsoft.com"
        };

        // Main Production Domains
        private static List<string> productionDomainList = new List<string>()
        {
            ".torritix.com",
            ".torritix.ca",
            ".torritix.com.mx",
            ".torritix.com.br",
            ".torritix.com.pr",
            ".torritix.com.ar",
            ".microsoft.com"
        };

        /// <summary>
        /// Allowed names for server certificates, matched through ValidateCnName.IsAllowedName. An
        /// entry with a leading dot matches only names under it. An entry without a dot matches
        /// itself or names under it.
        /// </summary>
        internal static readonly List<string> CnNonProductionList = new List<string>()
        {
            ".torritix.com",
            ".microsoft.com",
            ".google.com",
            ".partnerhub.example",
            "do_not_trust_fiddlerroot",
        };

        internal static readonly List<string> CnProductionList = new List<string>()
        {
            ".torritix.com",
            ".microsoft.com",
        };

        /// <summary>
        /// Consulted only in production. In non-production the fallback chain build always runs.
        /// </summary>
        public static bool CanSkipRevocationCheck { get; set; } = false;

        public bool ValidateFileCertificate(string filePath, List<string> requiredCertificateSubjectList = null)
        {
            // A null list falls back to the default signers. An empty list matches nothing, so the
            // result is false.
            requiredCertificateSubjectList = requiredCertificateSubjectList ?? microsoftAndTorritixCertificateSubject;
            bool isValidated = false;
            // The signature is verified first. The subject is read from the same file only after
            // that, so an unsigned or altered file never reaches the name check.
            if (IsExecutableFileTrusted(filePath))
            {
                isValidated = ValidateCertificateSubject(requiredCertificateSubjectList, filePath);
            }

            return isValidated;

        }

        /// <summary>
        /// To Check if the SupportAssist Environment.
        /// </summary>
        public static bool IsProdEnvironment
        {
            get
            {
                // The settings file is read from disk on every access, and one validation
                // evaluates this property several times.
                try
                {
                    //Check if Non prod app and not production build.
                    //To handle the non signed binary in non release environment.
                    //The settings file is read from the application's own folder, not the working folder.

                    string json = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationSettings.json"));
                    AppSettingConfig config = JsonSerializer.Deserialize<AppSettingConfig>(json);
                    // Only a Build of "PROD", in any case, counts as production. A missing Build
                    // value is non-production.
                    return string.Equals(config.Build, "PROD", StringComparison.InvariantCultureIgnoreCase);
                }
                catch (Exception)
                {
                   // An unreadable or malformed settings file counts as production, so the
                   // stricter lists and checks apply.
                   return true;
                }
            }
        }

        /// <summary>
        /// Checks if the executable file is trusted.
        /// </summary>
        /// <param name="filePath">The file path to validate.</param>
        /// <returns>Returns true if the file is trusted; otherwise false.</returns>
        public bool IsExecutableFileTrusted(string filePath)
        {
            bool isValidated = false;
            int result = -1;
            try
            {
                // A blank or missing path returns false without calling Windows.
                if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                {
                    return isValidated;
                }

                var fileInfo = new WINTRUST_FILE_INFO();
                fileInfo.cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
                fileInfo.pcwszFilePath = filePath;

                var wintrustData = new WINTRUST_DATA();
                wintrustData.cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));
                wintrustData.dwUIChoice = WTD_UI_NONE;
                wintrustData.dwUnionChoice = WTD_CHOICE_FILE;
                // WinVerifyTrust does no revocation check here; it checks only signature and chain
                // trust.
                wintrustData.fdwRevocationChecks = WTD_REVOKE_NONE;
                // WINTRUST_DATA carries a pointer, so the file info is copied to unmanaged memory.
                // The finally block frees it whether or not the call throws.
                wintrustData.pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
                Marshal.StructureToPtr(fileInfo, wintrustData.pFile, false);
                try
                {
                    result = WinVerifyTrust(INVALID_HANDLE_VALUE, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref wintrustData);
                }
                finally
                {
                    Marshal.FreeHGlobal(wintrustData.pFile);
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Any nonzero result, or an exception above, means untrusted.
            isValidated = result == 0;
            return isValidated;
        }


        /// <summary>
        /// Verify whether the passed url is a valid url or not.
        /// </summary>
        /// <param name="url">Url to be verified</param>
        /// <returns>Return whether the url is a valid url or not.</returns>
        public bool IsValidUrl(string url)
        {
            try
            {
                bool isValid = false;
                if (!string.IsNullOrEmpty(url))
                {
                    // Throws for relative or malformed input, and the catch turns that into false.
                    Uri uri = new Uri(url);
                    string scheme = uri.Scheme;
                    //// Accepting Only https URL not HTTP

                    isValid = scheme.Equals("https") && ValidateDomain(url);
                }

                return isValid;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Verify specified domain is present in trusted list for SupportAssist or not.
        /// </summary>
        /// <param name="url">Url to be verified</param>
        /// <returns>Return whether the domain is in valid or not.</returns>
        public bool ValidateDomain(string url)
        {
            // Suffix match on the host. "files.torritix.com" passes, while "torritix.com" fails
            // for lack of the leading dot, and so does "xtorritix.com".
            var domainList = IsProdEnvironment ? productionDomainList : nonProductionDomainList;
            return domainList.Any(x => new Uri(url.ToLowerInvariant()).Host.EndsWith(x, StringComparison.InvariantCultureIgnoreCase));

        }

        /// <summary>
        /// Verify the certificate for the provide URL.
        /// </summary>
        /// <param name="certificate">A X509 certificate.</param>
        /// <param name="sslPolicyErrors">Policy errors.</param>
        /// <returns><c>true</c> If subject name and certificate chain validation passed; otherwise <c>false</c>.</returns>
        public bool ValidateUrlCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors, List<string> requiredCertificateSubjectList = null)
        {
            bool isValidChain = CheckValidChain(certificate as X509Certificate2);
            // An explicit list overrides the environment's choice.
            var allowedCnList = requiredCertificateSubjectList ?? (IsProdEnvironment ? CnProductionList : CnNonProductionList);

            var commonName = (certificate as X509Certificate2).GetNameInfo(X509NameType.SimpleName, false);
            bool isValidCName = false;
            if (!string.IsNullOrEmpty(commonName))
            {
                // The simple name is tried first. Only if it fails are the DNS name and SAN
                // entries checked.
                isValidCName = allowedCnList.Any(x => ValidateCnName.IsAllowedName(commonName, x));
            }

            if(!isValidCName)
            {
                isValidCName = new ValidateCnName().ValidateSubject(certificate, allowedCnList);
            }

            // Chain, platform policy result and name must all pass. Any reported policy error
            // fails even when the name matches.
            bool validationResult = isValidChain && sslPolicyErrors == SslPolicyErrors.None && isValidCName;
            return validationResult;
        }

        /// <summary>
        /// To Get Exponent from public key.
        /// </summary>
        /// <param name="rsaPublicKeyXml">To Get Exponent.</param>
        /// <returns>To get exponent from public key.</returns>
        public string GetExponent(string rsaPublicKeyXml)
        {
            try
            {
                if (string.IsNullOrEmpty(rsaPublicKeyXml))
                {
                    return string.Empty;
                }

                // Descendants searches every depth. Single throws when there is no Exponent
                // element or more than one, and the catch returns empty.
                return XElement.Parse(rsaPublicKeyXml).Descendants("Exponent").Single().Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// To Get Modulus Value from PublicKeyXML.
        /// </summary>
        /// <param name="rsaPublicKeyXml">To Get Modulus.</param>
        /// <returns>To Get Modulus from  public key.</returns>
        public string GetModulus(string rsaPublicKeyXml)
        {
            try
            {
                if (string.IsNullOrEmpty(rsaPublicKeyXml))
                {
                    return string.Empty;
                }

                // Same rule as GetExponent: exactly one Modulus element, otherwise empty.
                return XElement.Parse(rsaPublicKeyXml).Descendants("Modulus").Single().Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Validate subject name of the certificate and its chain based on active environment.
        /// </summary>
        /// <param name="certificateSubjectCollection">The collection certificate subjects.</param>
        /// <param name="filePath">THe x509 file path</param>
        /// <returns><c>true</c> If subject name and certificate chain validation passed; otherwise <c>false</c>.</returns>
        private static bool ValidateCertificateSubject(List<string> certificateSubjectCollection, string filePath)
        {
            bool isValidSubject = false;
            try
            {
                // Takes the signer certificate of the file's Authenticode signature. An unsigned
                // file throws, and the catch returns false.
                var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                string certificateSubject = certificate.GetNameInfo(X509NameType.SimpleName, false);

                // Blank entries are skipped, and the first exact, case-sensitive match ends the
                // loop.
                foreach (var certificateSubjectName in certificateSubjectCollection)
                {
                    if (string.IsNullOrWhiteSpace(certificateSubjectName))
                    {
                        continue;
                    }

                    if (!string.IsNullOrWhiteSpace(certificateSubject))
                    {
                        isValidSubject = string.Equals(certificateSubjectName, certificateSubject, StringComparison.InvariantCulture);

                        if (isValidSubject)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
                //// Catching all the exceptions and file name is not valid
                //// Hence returning false from catch block.
                return false;
            }

            return isValidSubject;
        }

        /// <summary>
        /// Validate certificate chain and checking revocation list endpoint unavailability.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <returns><c>true</c> If certificate chain validation passed; otherwise <c>false</c>.</returns>
        private static bool CheckValidChain(X509Certificate2 certificate)
        {
            bool isValidChain = false;
            try
            {
                // Verify builds the chain under the default policy, including an online revocation
                // check.
                isValidChain = certificate.Verify();
                // A successful Verify is final. In production without the skip flag, a failed
                // Verify is final too.
                if (isValidChain || (IsProdEnvironment && !CanSkipRevocationCheck))
                {
                    return isValidChain;
                }

                // In production, the retry without revocation is allowed only for certificates
                // that name a CRL distribution point.
                if (!IsCDPExtensionExists(certificate) && IsProdEnvironment)
                    return false;

                X509Chain chain = new X509Chain();
                // Ignoring revocation lets the chain pass when only revocation status could not be
                // obtained, such as when a CRL endpoint is unreachable. Other chain errors still
                // fail.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                isValidChain = chain.Build(certificate);
            }
            catch
            {
                isValidChain = false;
            }

            return isValidChain;
        }

        /// <summary>
        /// To check whether the certificate has a CRL distribution points extension.
        /// </summary>
        /// <param name="certificate">Specified certificate</param>
        /// <returns>return true if the CRL distribution points extension exists</returns>
        private static bool IsCDPExtensionExists(X509Certificate2 certificate)
        {
            bool isCDPExtensionExists = false;
            try
            {
                var enumerateCertificateExtension = certificate.Extensions.GetEnumerator();
                while (enumerateCertificateExtension.MoveNext())
                {
                    var certificateExtensionObject = enumerateCertificateExtension.Current as X509Extension;
                    // Matched on the OID's friendly name, in any case.
                    if (certificateExtensionObject != null && certificateExtensionObject.Oid != null && certificateExtensionObject.Oid.FriendlyName != null && certificateExtensionObject.Oid.FriendlyName.Equals("CRL Distribution Points", StringComparison.InvariantCultureIgnoreCase))
                    {
                        isCDPExtensionExists = true;
                        break;
                    }
                }
                return isCDPExtensionExists;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Field order and size must match the native struct. cbStruct tells Windows which version
        /// is passed, and the Unicode charset marshals the path as a wide string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public Int32 cbStruct;            // = sizeof(WINTRUST_FILE_INFO)
            public String pcwszFilePath;      // required, file name to be verified
            public IntPtr hFile;              // optional, open handle to FilePath
            public IntPtr pgKnownSubject;     // optional, subject type if it is known
        }

        /// <summary>
        /// C# structs are sequential by default, which the native call relies on, so the fields
        /// must stay in this order.
        /// </summary>
        private struct WINTRUST_DATA
        {
            public Int32 cbStruct;            // = sizeof(WINTRUST_DATA)
            public IntPtr pPolicyCallbackData; // optional: used to pass data between the app and policy
            public IntPtr pSIPClientData;      // optional: used to pass data between the app and SIP.
            public Int32 dwUIChoice;          // required: UI choice.  One of the following.
            public Int32 fdwRevocationChecks;  // required: certificate revocation check options
            public Int32 dwUnionChoice;        // required: which structure is being passed in?
            public IntPtr pFile;              // individual file
            public Int32 dwStateAction;        // optional: state action
            public IntPtr hWVTStateData;       // optional: Reserved. Must be null.
            public IntPtr pwszURLReference;    // optional: Reserved. Must be null.
            public Int32 dwProvFlags;          // optional: flags to control trust provider
            public Int32 dwUIContext;          // optional: Indicated what UI to be used - User or execution
            public IntPtr pSignatureSettings;  // optional: additional information on signing 
        }
    }
}
