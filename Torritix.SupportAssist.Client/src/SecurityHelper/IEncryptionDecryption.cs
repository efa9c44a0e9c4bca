/*
 * Declares string encryption and decryption with a key and an optional user key, a SHA1-based
 * decryption variant, random key generation and a GUID derived from a value.
 */
namespace Torritix.SupportAssist.Client.SecurityHelper
{
    /// <summary>
    /// Contract of <see cref="EncryptionDecryption"/>.
    /// </summary>
    public interface IEncryptionDecryption
    {
        string GenerateRandomSecureKey();

        string EncryptString(string plainText, string key, string userKey = null);

        string DecryptString(string cipherText, string key, string userKey = null);

        string DecryptStringUsingSHA1(string cipherText, string key, string userKey = null);

        string GenerateGuid(string value);
    }
}
