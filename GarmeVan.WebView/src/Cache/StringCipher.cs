/*
 * Symmetric string encryption using Rijndael in CBC mode. The 256-bit key is derived only from the
 * pass phrase, with no salt, and a fixed IV is used. Encrypt returns Base64 text. Decrypt reverses
 * it and must get the same pass phrase to rebuild the same key.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarmeVan.WebView.Cache
{
    public static class StringCipher
    {
        /// <summary>
        /// Both methods must use this same 16-byte IV. Its length matches Rijndael's default
        /// 128-bit block.
        /// </summary>
        private static readonly byte[] initVectorBytes = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");
        /// <summary>
        /// Key length in bits, so keysize / 8 requests 32 key bytes from the derivation.
        /// </summary>
        private const int keysize = 256;

        public static string Encrypt(string plainText, string passPhrase)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // The salt is null, so the derived key depends only on the pass phrase. This lets
            // Decrypt rebuild the key that Encrypt used.
            using (var password = new PasswordDeriveBytes(passPhrase, null))
            {
                var keyBytes = password.GetBytes(keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // Writes the final padded block into the memory stream. This must
                                // happen before ToArray, or the last block would be missing.
                                cryptoStream.FlushFinalBlock();
                                var cipherTextBytes = memoryStream.ToArray();
                                return System.Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }
        public static string Decrypt(string cipherText, string passPhrase)
        {
            // The input must be Base64 text as produced by Encrypt; other text makes
            // FromBase64String throw.
            var cipherTextBytes = System.Convert.FromBase64String(cipherText);
            using (var password = new PasswordDeriveBytes(passPhrase, null))
            {
                var keyBytes = password.GetBytes(keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // After padding is removed, the plain text is never longer than
                                // the cipher text, so a buffer of the cipher text's length can
                                // hold it.
                                var cipherTextBytesDecrypted = new byte[cipherTextBytes.Length];
                                var byteCount = cryptoStream.Read(cipherTextBytesDecrypted, 0, cipherTextBytesDecrypted.Length);
                                return Encoding.UTF8.GetString(cipherTextBytesDecrypted, 0, byteCount);
                            }
                        }
                    }
                }
            }
        }
    }
}
