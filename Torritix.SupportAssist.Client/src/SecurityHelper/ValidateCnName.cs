namespace Torritix.SupportAssist.Client.SecurityHelper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;


    /// <summary>
    /// Matches a certificate's DNS name and Subject Alternative Name entries against allowed names.
    /// </summary>
    public class ValidateCnName : IValidateCnName
    {
        public bool ValidateSubject(X509Certificate certificate, List<string> commonNameList)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            if (commonNameList == null)
            {
                throw new ArgumentNullException(nameof(commonNameList));
            }

            // A plain X509Certificate is wrapped so that name and extension access work.
            var certificate2 = certificate as X509Certificate2 ?? new X509Certificate2(certificate);
            var names = new List<string>
            {
                certificate2.GetNameInfo(X509NameType.DnsName, false)
            };

            foreach (X509Extension extension in certificate2.Extensions)
            {
                if (extension.Oid == null || extension.Oid.Value != "2.5.29.17")
                {
                    continue;
                }

                foreach (var entry in extension.Format(true).Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var separator = entry.LastIndexOf('=');
                    names.Add(separator >= 0 ? entry.Substring(separator + 1).Trim() : entry.Trim());
                }
            }

            return names.Any(name => !string.IsNullOrEmpty(name)
                && commonNameList.Any(x => !string.IsNullOrEmpty(x) && IsAllowedName(name, x)));
        }

        /// <summary>
        /// Whether the name is the allowed name or lies under it, at a label boundary.
        /// </summary>
        /// <param name="name">Name from the certificate</param>
        /// <param name="allowedName">Allowed name; one that starts with a dot matches only names under it</param>
        /// <returns>True if the name is allowed; otherwise false.</returns>
        internal static bool IsAllowedName(string name, string allowedName)
        {
            // Case-insensitive. ".torritix.com" matches "a.torritix.com" but not "torritix.com".
            // "torritix.com" matches both. Neither matches "xtorritix.com".
            return string.Equals(name, allowedName, StringComparison.InvariantCultureIgnoreCase)
                || name.EndsWith(allowedName.StartsWith(".") ? allowedName : "." + allowedName, StringComparison.InvariantCultureIgnoreCase);
        }

    }
}
