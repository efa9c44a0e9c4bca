namespace Torritix.SupportAssist.Client.SecurityHelper
{
    /// <summary>
    /// The algorithm flag written as the first byte of an encrypted string.
    /// </summary>
    public enum EncryptionType : byte
    {
        Rijndael256 = 1
    }
}
