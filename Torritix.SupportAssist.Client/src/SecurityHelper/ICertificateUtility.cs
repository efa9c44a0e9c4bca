/*
 * Declares checks of a file's signature, of URLs, of domains and of TLS server certificates
 * against optional subject lists, and reads the exponent and modulus out of an RSA public key
 * given as XML.
 */
namespace Torritix.SupportAssist.Client.SecurityHelper
{
    using System.Collections.Generic;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Contract of <see cref="CertificateUtility"/>.
    /// </summary>
    public interface ICertificateUtility
    {
        bool ValidateFileCertificate(string filePath, List<string> requiredCertificateSubjectList = null);

        bool IsExecutableFileTrusted(string filePath);

        bool IsValidUrl(string url);

        bool ValidateDomain(string url);

        bool ValidateUrlCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors, List<string> requiredCertificateSubjectList = null);

        string GetExponent(string rsaPublicKeyXml);

        string GetModulus(string rsaPublicKeyXml);
    }
}
