using System;
using System.Security.Cryptography;
using System.Text;

namespace DraroVia.Utils
{
    public static class CryptoHelper
    {
        private const string RandomStringChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// AES-encrypts <paramref name="plainText"/>; the key is SHA-256 of <paramref name="key"/>, the IV is MD5 of <paramref name="iv"/>.
        /// </summary>
        /// <returns>Base64 of the cipher text.</returns>
        public static string EncryptString(string plainText, string key, string iv)
        {
            using (var aes = Aes.Create())
            {
                // SHA-256 yields 32 bytes, so this is AES-256 whatever the length of the key text.
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                // MD5 yields 16 bytes, the AES block size an IV must have.
                aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(iv));
                var plain = Encoding.UTF8.GetBytes(plainText);

                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Cryptographically random string of letters and digits.
        /// </summary>
        public static string RandomString(int length)
        {
            // Letters and digits only, 62 characters. A length of 0 gives an empty string and a
            // negative length throws.
            return RandomNumberGenerator.GetString(RandomStringChars, length);
        }
    }
}
