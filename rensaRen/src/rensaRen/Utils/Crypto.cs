/*
 * Hashing and encoding helpers. MDString gives a lowercase hex MD5 digest, Encrypt and Decrypt run
 * Rijndael in CBC mode with a key derived from a password through PasswordDeriveBytes, and the
 * Base64 pair converts UTF-8 text. Encrypt and Decrypt must get the same password, salt, hash
 * algorithm, iteration count, initial vector and key size, since any difference changes the key or
 * IV. Ciphertext travels as Base64 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace rensaRen.Utils
{
    /// <summary>
    /// Шифрование комманд
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Hashes the ASCII bytes of the string, so non-ASCII characters are replaced with '?'
        /// before hashing. Each of the 16 hash bytes becomes two hex digits, giving 32 characters.
        /// </summary>
        public static string MDString(string str)
        {
            var md5 = MD5.Create();
            var inputBytes = System.Text.Encoding.ASCII.GetBytes(str);
            var hash = md5.ComputeHash(inputBytes);
            var sb = new StringBuilder();
            foreach (var t in hash)
            {
                sb.Append(t.ToString("x2"));
            }
            return sb.ToString();
        }

        public static string Encrypt(
            string plainText,
            string password,
            string salt = "<salt>",
            string hashAlgorithm = "SHA1",
            int passwordIterations = 3,
            string initialVector = "<initial-vector>",
            int keySize = 256)
        {
            // Null or empty input returns an empty string without touching the cipher, and Decrypt
            // does the same, so an empty string round-trips.
            if (string.IsNullOrEmpty(plainText))
                return "";

            // The IV string is used as ASCII bytes, and its byte count must equal the cipher's
            // 16-byte block size or CreateEncryptor throws.
            byte[] initialVectorBytes = Encoding.ASCII.GetBytes(initialVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(salt);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            var password1 = new PasswordDeriveBytes(password, saltValueBytes, hashAlgorithm, passwordIterations);
            // keySize is in bits, so 256 gives 32 key bytes.
            byte[] keyBytes = password1.GetBytes(keySize / 8);
            var rijndaelManaged = new RijndaelManaged {Mode = CipherMode.CBC};
            byte[] cipherTextBytes;
            using (var encryptor = rijndaelManaged.CreateEncryptor(keyBytes, initialVectorBytes))
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                        // FlushFinalBlock writes the padded last block. Reading the memory stream
                        // before this call would miss the tail.
                        cryptoStream.FlushFinalBlock();
                        cipherTextBytes = memoryStream.ToArray();
                        memoryStream.Close();
                        cryptoStream.Close();
                    }
                }
            }
            rijndaelManaged.Clear();
            // Ciphertext length is a multiple of 16 bytes. For example, 5 UTF-8 bytes pad to 16,
            // which Base64 turns into 24 characters.
            return Convert.ToBase64String(cipherTextBytes);
        }

        internal static string Decrypt(
            string cipherText,
            string password,
            string salt = "<salt>",
            string hashAlgorithm = "SHA1",
            int passwordIterations = 3,
            string initialVector = "<initial-vector>",
            int keySize = 256)
        {
            if (string.IsNullOrEmpty(cipherText))
                return "";

            var initialVectorBytes = Encoding.ASCII.GetBytes(initialVector);
            var saltValueBytes = Encoding.ASCII.GetBytes(salt);
            // Throws FormatException when the text isn't valid Base64.
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            var password1 = new PasswordDeriveBytes(password, saltValueBytes, hashAlgorithm, passwordIterations);
            var keyBytes = password1.GetBytes(keySize / 8);
            var rijndaelManaged = new RijndaelManaged { Mode = CipherMode.CBC };
            // The buffer is sized to the ciphertext, which is never shorter than the plaintext
            // left after padding is removed.
            var plainTextBytes = new byte[cipherTextBytes.Length];
            var decryptedByteCount = 0;
            using (var decryptor = rijndaelManaged.CreateDecryptor(keyBytes, initialVectorBytes))
            {
                using (var memoryStream = new MemoryStream(cipherTextBytes))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        // The returned count bounds the decoded text so the unused tail of the
                        // buffer is left out.
                        decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                        memoryStream.Close();
                        cryptoStream.Close();
                    }
                }
            }
            rijndaelManaged.Clear();
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }

        /// <summary>
        /// Base64 encode
        /// </summary>
        /// <param name="plainText">Текст для кодирования</param>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// Base64 decode
        /// </summary>
        /// <param name="base64EncodedData">Данные для декодирования</param>
        public static string Base64Decode(string base64EncodedData)
        {
            // Invalid Base64 or null input is caught and returns an empty string.
            try
            {
                var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
                return Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
