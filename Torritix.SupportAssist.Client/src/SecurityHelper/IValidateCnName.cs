/*
 * Declares a single check of a certificate's subject against a list of common names.
 */
namespace Torritix.SupportAssist.Client.SecurityHelper
{
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Contract of <see cref="ValidateCnName"/>.
    /// </summary>
    public interface IValidateCnName
    {
        bool ValidateSubject(X509Certificate certificate, List<string> commonNameList);
    }
}
