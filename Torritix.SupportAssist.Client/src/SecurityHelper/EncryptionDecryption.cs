namespace Torritix.SupportAssist.Client.SecurityHelper
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using Torritix.SupportAssist.Client.Logger;

    /// <summary>
    /// AES in CFB mode with 8-bit feedback and PKCS7 padding, using a random IV per message. Output
    /// is base64 of a flag byte, the IV, a hash of the ciphertext, then the ciphertext.
    /// </summary>
    public class EncryptionDecryption : IEncryptionDecryption
    {
        /// <summary>
        /// 16 bytes, the AES block size.
        /// </summary>
        private const int IvLength = 16;
        private const int SHA1HashLength = 20;
        private const int SHA256HashLength = 32;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(EncryptionDecryption));

        /// <summary>
        /// Written as the first byte of every output. DecryptString accepts only strings whose
        /// first byte equals Decryptor.
        /// </summary>
        private readonly static EncryptionType Encryptor = EncryptionType.Rijndael256;

        private static EncryptionType Decryptor = EncryptionType.Rijndael256;
        /// <summary>
        /// Per instance and never reset. After two failed attempts, later calls on the same
        /// instance only log and return empty.
        /// </summary>
        private int retryCountRandomNumber = 0;

        /// <summary>
        ///  To Generate Random Secure key.
        /// </summary>
        /// <returns>A base64 string representing an randam aes key</returns>
        public string GenerateRandomSecureKey()
        {
            ////Retry flow: Whenever Exception happens in last instance , retry for generate the key

            if (retryCountRandomNumber <= 1)
            {
                try
                {
                    var rijn = Aes.Create();
                    rijn.GenerateIV();
                    rijn.GenerateKey();
                    rijn.KeySize = 192; // 24 bytes
                    var key = rijn.Key;

                    // Convert the random byte array to a base64 encoded string.
                    return Convert.ToBase64String(key);
                }
                catch (Exception ex)
                {

                    // Attempts run while the counter is 0 or 1, so an instance makes at most two.
                    this.Logger.Error($"Generate Random Number Failed with exception : {ex.Message} .Retrying the generation");
                    retryCountRandomNumber++;
                    GenerateRandomSecureKey();
                }
            }
            else
            {
                this.Logger.Error("Generate Random Number Failed more than once. The SupportAssistapplication won't function as expecetd without the key");
            }
            
            return string.Empty;
        }

        /// <summary>
        /// To generate the encryption string using the specified key using AES256.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <param name="key">The key.</param>
        /// <param name="userKey">The userKey is mixed with the key (mixed every second element).</param>
        /// <returns>A base64 string representing the encrypted text or null if there was an error in encrypting the plain text.</returns>
        /// <remarks>
        /// This encryption method uses Rijndael 256 (AES-256).
        /// 
        /// Layout of the encrypted string:
        ///  1 byte that identifies the encryption algoritm | 16 byte Initilization Vector(IV) | SHA-256 hash of the encrypted block (32 bytes) | Encrypted block
        /// </remarks>
        public string EncryptString(string plainText, string key, string userKey = null)
        {
            byte[] iv; // This will be populated after we encrypt the block

            try
            {
                // Null or empty text or key returns null, and no exception escapes this method.
                if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(key))
                {
                    this.Logger.Debug("Cannot encrypt an empty string!");
                    return null;
                }
                // The key must be exactly 32 UTF-8 bytes: 32 ASCII characters, or fewer characters
                // if some are multibyte.
                var keyBytes = Encoding.UTF8.GetBytes(key);

                // Ensure the key is 256 bits
                if (keyBytes.Length != SHA256HashLength)
                {
                    this.Logger.Error("The key used for this algorithm must be 32-bits");
                    return null;
                }

                // merge the secure key with supplied key if supplied
                if (!string.IsNullOrEmpty(userKey))
                {
                    var userKeyBytes = Encoding.UTF8.GetBytes(userKey);
                    // Overwrites bytes of keyBytes in place. The same userKey must be supplied to
                    // decrypt.
                    MergeKeys(keyBytes, userKeyBytes);
                }

                // Encrypt the string to an array of bytes.  Note that iv is populated by reference
                var dataBytes = Encoding.UTF8.GetBytes(plainText);

                var encryptedBlock = EncryptBlock(dataBytes, keyBytes, out iv);

                // Ensure the block encrypted successfully
                if (encryptedBlock.Length == 0)
                    return null;

                // Calculate an SHA-256 hash of the encrypted block so we can ensure the block was not corrupted
                var encryptedBlockHash = CalculatedHash(encryptedBlock);

                // Allocate 17 bytes + the size of the encrypted block
                using (var stream = new MemoryStream(encryptedBlock.Length + IvLength + 1))
                using (var writer = new BinaryWriter(stream))
                {
                    // Write the single-byte flag that identifies what this block is encrypted with
                    writer.Write((byte)Encryptor); // 1

                    // Write the 16-byte IV
                    writer.Write(iv); // 16

                    // Write the SHA-256 hash
                    writer.Write(encryptedBlockHash); // 32

                    // Write the rest of the encrypted block
                    writer.Write(encryptedBlock);

                    // Fixed layout: byte 0 is the type, bytes 1 to 16 the IV, 17 to 48 the hash,
                    // 49 onwards the block. For example, a 20-byte block gives 69 bytes, or 92
                    // base64 characters. DecryptString reads these exact offsets.
                    var encryptedBytes = stream.ToArray();
                    return Convert.ToBase64String(encryptedBytes);
                }
            }
            catch (Exception ex)
            {
                //catch all the possible exception that could occur while encrypting
                this.Logger.Error("Error occured while encrypting " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// To Decrypt Cypher Text.
        /// </summary>
        /// <param name="cipherText">To Decrypt Cypher Text.</param>
        /// <param name="key">The Key.</param>
        /// <param name="userKey">The userKey is mixed with the key (mixed every second element).</param>
        /// <returns>A string representing the original (decrypted) text that was encrypted by this class.</returns>
        public string DecryptString(string cipherText, string key, string userKey = null)
        {
            try
            {
                if (string.IsNullOrEmpty(cipherText))
                {
                    this.Logger.Debug("Cannot decrypt an empty string!");
                    return null;
                }

                if (key.Length != SHA256HashLength)
                {
                    this.Logger.Error("The key used for this algorithm must be 32 bytes");
                    return null;
                }

                var keyBytes = Encoding.UTF8.GetBytes(key);

                // merge the secure key with supplied key if supplied
                if (!string.IsNullOrEmpty(userKey))
                {
                    var userKeyBytes = Encoding.UTF8.GetBytes(userKey);
                    MergeKeys(keyBytes, userKeyBytes);
                }

                var cipherBytes = Convert.FromBase64String(cipherText);
                // An empty decoded array throws on this index, and the catch returns null.
                var type = (EncryptionType)cipherBytes[0];

                // First, you need to ensure that the string was encrypted wtih Rijndael256
                if (type != Decryptor)
                {
                    this.Logger.Error("The specified string was not encrypted using Rijndael256");
                    return null;
                }

                var iv = new byte[IvLength];
                var hash = new byte[SHA256HashLength];
                // For example, 69 bytes leave 69 - 16 - 32 - 1 = 20 block bytes. Input shorter
                // than 49 bytes gives a negative length, which throws and returns null.
                var encryptedBlock = new byte[cipherBytes.Length - IvLength - SHA256HashLength - 1];

                // Copy the IV out of the cipherBytes array, it is unencrypted
                Array.Copy(cipherBytes, 1, iv, 0, IvLength);

                // Copy the encrypted block's hash out of the cipherBytes array, it is unencrypted
                Array.Copy(cipherBytes, 17, hash, 0, SHA256HashLength);

                // Copy the encrypted block out of the cipherBytes array
                Array.Copy(cipherBytes, 49, encryptedBlock, 0, encryptedBlock.Length);

                // Calculate an SHA-256 hash of the encrypted block so we can ensure the block is not corrupted
                var encryptedBlockHash = CalculatedHash(encryptedBlock);
               
                // Ensure the hash we calculated matches the one we popped from the encrypted block
                for (var i = 0; i < (SHA256HashLength); i++)
                {
                    if (hash[i] != encryptedBlockHash[i])
                    {
                        this.Logger.Error("The SHA-1 hash of the block does not match what the encryptor calculated.  The encrypted block is corrupt!");
                        return null;
                    }
                }

                // Reached only when every hash byte matched, so a corrupted block is never
                // decrypted.
                var decryptedBytes = DecryptBlock(encryptedBlock, keyBytes, iv);
                // An empty result is reported as null, not as an empty string.
                return decryptedBytes.Length != 0 ? Encoding.UTF8.GetString(decryptedBytes) : null;
            }
            catch (Exception ex)
            {
                //catch all the possible exception that could occur while decrypting
                this.Logger.Error("Error occured while decrypting " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// To Decrypt Cypher Text which uses SHA1 hash for verification.
        /// </summary>
        /// <param name="cipherText">To Decrypt Cypher Text.</param>
        /// <param name="key">The Key.</param>
        /// <param name="userKey">The userKey is mixed with the key (mixed every second element).</param>
        /// <returns>A string representing the original (decrypted) text that was encrypted by this class.</returns>
        public string DecryptStringUsingSHA1(string cipherText, string key, string userKey = null)
        {
            try
            {
                if (string.IsNullOrEmpty(cipherText))
                {
                    this.Logger.Debug("Cannot decrypt an empty string!");
                    return null;
                }

                if (key.Length != SHA256HashLength)
                {
                    this.Logger.Error("The key used for this algorithm must be 32 bytes");
                    return null;
                }

                var keyBytes = Encoding.UTF8.GetBytes(key);

                // merge the secure key with supplied key if supplied
                if (!string.IsNullOrEmpty(userKey))
                {
                    var userKeyBytes = Encoding.UTF8.GetBytes(userKey);
                    MergeKeys(keyBytes, userKeyBytes);
                }

                var cipherBytes = Convert.FromBase64String(cipherText);
                var type = (EncryptionType)cipherBytes[0];

                // First, you need to ensure that the string was encrypted wtih Rijndael256
                if (type != Decryptor)
                {
                    this.Logger.Error("The specified string was not encrypted using Rijndael256");
                    return null;
                }

                var iv = new byte[IvLength];
                var hash = new byte[SHA1HashLength];
                // Layout with a 20-byte SHA-1 hash: 1 + 16 + 20 + block, so the block starts at
                // 37. Both layouts share the same type byte. A string in the other layout fails
                // the hash check and returns null.
                var encryptedBlock = new byte[cipherBytes.Length - IvLength - SHA1HashLength - 1];

                // Copy the IV out of the cipherBytes array, it is unencrypted
                Array.Copy(cipherBytes, 1, iv, 0, IvLength);

                // Copy the encrypted block's hash out of the cipherBytes array, it is unencrypted
                Array.Copy(cipherBytes, 17, hash, 0, SHA1HashLength);

                // Copy the encrypted block out of the cipherBytes array
                Array.Copy(cipherBytes, 37, encryptedBlock, 0, encryptedBlock.Length);

                // Calculate an SHA-1 hash of the encrypted block so we can ensure the block is not corrupted
                byte[] encryptedBlockHash;
                // EncryptString never writes this layout; SHA-1 is used only to check strings
                // already in this form.
                using (var sha = SHA1.Create())
                {
                    encryptedBlockHash = sha.ComputeHash(encryptedBlock);
                }

                // Ensure the hash we calculated matches the one we popped from the encrypted block
                for (var i = 0; i < (SHA1HashLength); i++)
                {
                    if (hash[i] != encryptedBlockHash[i])
                    {
                        this.Logger.Error("The SHA-1 hash of the block does not match what the encryptor calculated.  The encrypted block is corrupt!");
                        return null;
                    }
                }

                var decryptedBytes = DecryptBlock(encryptedBlock, keyBytes, iv);
                return decryptedBytes.Length != 0 ? Encoding.UTF8.GetString(decryptedBytes) : null;
            }
            catch (Exception ex)
            {
                //catch all the possible exception that could occur while decrypting
                this.Logger.Error("Error occured while decrypting " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Generate and GUID for the input string value
        /// </summary>
        /// <param name="value">Input string</param>
        /// <returns>Return generated GUID.</returns>
        public string GenerateGuid(string value)
        {
            // Null, empty or whitespace input returns an empty string.
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            var encodeValue = Encoding.UTF8.GetBytes(value);

            var base64Value = CalculatedHash(encodeValue);

            // Deterministic: dash-separated hex of the first min(input bytes + 1, 32) bytes of the
            // SHA-256 hash. For example, "abc" (3 bytes) gives 4 bytes, "XX-XX-XX-XX". Input of 31
            // bytes or more uses all 32.
            return BitConverter.ToString(base64Value, 0, Math.Min(encodeValue.Length + 1, base64Value.Length));

        }

        /// <summary>
        /// To Encrypt the Block.
        /// </summary>
        /// <param name="input">Bytes to be Encrypted.</param>
        /// <param name="key">Key of The Encryption.</param>
        /// <param name="iv">Initialization vector.</param>
        /// <returns>Feed Back Encoded Data.</returns>
        private byte[] EncryptBlock(byte[] input, byte[] key, out byte[] iv)
        {
            // Empty input returns a one-byte array, not an empty one, and sets iv to null.
            if (input == null || input.Length < 1)
            {
                this.Logger.Debug("Cannot encrypt an empty block!");
                iv = null;
                return new byte[1];
            }

            byte[] encryptedBytes;

            var rijn = Aes.Create();
            rijn.BlockSize = 128; // 16 bytes
            // Mode, feedback size and padding must match DecryptBlock exactly, or decryption
            // fails.
            rijn.Mode = CipherMode.CFB;
            rijn.FeedbackSize = 8;
            rijn.Padding = PaddingMode.PKCS7;
            // A new random IV per call means the same text encrypts differently each time. The IV
            // travels unencrypted in the output.
            rijn.GenerateIV(); // Select a random IV
            iv = rijn.IV;

            // ReSharper disable once AssignNullToNotNullAttribute -False Analyser error
            using (var encryptor = rijn.CreateEncryptor(key, iv))
            {
                using (var stream = new MemoryStream())
                {
                    // Disposing the CryptoStream writes the final padded bytes, so ToArray must
                    // come after this using block ends.
                    using (var encryptStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                    {
                        encryptStream.Write(input, 0, input.Length);
                    }

                    encryptedBytes = stream.ToArray();
                }
            }

            return encryptedBytes;
        }

        // merge the secure key with supplied key if supplied
        private static void MergeKeys(byte[] key, byte[] secureKey)
        {
            // Writes userKey bytes to indices 11, 13, ..., 31, which leaves room for 11 bytes. A
            // 4-byte userKey changes indices 11, 13, 15 and 17. A longer one runs past the 32-byte
            // key and throws, and the public callers catch that and return null.
            var j = 11;
            foreach (var b in secureKey)
            {
                key[j] = b;
                j += 2;
            }
        }

        /// <summary>
        /// To decypt the block.
        /// </summary>
        /// <param name="encryptedBytes">The encrypted bytes.</param>
        /// <param name="key">The key.</param>
        /// <param name="iv">The initialization vector.</param>
        /// <returns>The decrypted string as a byte array.</returns>
        private byte[] DecryptBlock(byte[] encryptedBytes, byte[] key, byte[] iv)
        {
            if (encryptedBytes == null || encryptedBytes.Length < 1)
            {
                this.Logger.Debug("Cannot decrypt an empty block!");
                return new byte[1];
            }

            if (key.Length != SHA256HashLength)
            {
                this.Logger.Error("The key used for this algorithm must be 256-bits");
                return new byte[1];
            }

            // These settings must mirror EncryptBlock.
            var rijn = Aes.Create();
            rijn.BlockSize = 128; // 16 bytes
            rijn.Mode = CipherMode.CFB;
            rijn.FeedbackSize = 8;
            rijn.Padding = PaddingMode.PKCS7;

            // ReSharper disable once AssignNullToNotNullAttribute
            using (var decryptor = rijn.CreateDecryptor(key, iv))
            {
                using (var stream = new MemoryStream())
                {
                    // Padding is checked and removed when this stream is disposed. A failure there
                    // throws to the caller's catch.
                    using (var decryptStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Write))
                    {
                        decryptStream.Write(encryptedBytes, 0, encryptedBytes.Length);
                    }

                    var decryptedBytes = stream.ToArray();

                    return decryptedBytes;
                }
            }
        }

        /// <summary>
        /// Calculates hash values
        /// </summary>
        /// <param name="encryptedBlock">Input encrypted bytes.</param>
        /// <returns>Hash byte array.</returns>
        private static byte[] CalculatedHash(byte[] encryptedBlock)
        {
            byte[] encryptedBlockHash;
            // SHA-256 yields 32 bytes, the SHA256HashLength that the layout reserves.
            using (var exSha = SHA256.Create())
            {
                encryptedBlockHash = exSha.ComputeHash(encryptedBlock);
            }

            return encryptedBlockHash;
        }
    }
}
