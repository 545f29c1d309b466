/*
 * Encrypt and Decrypt share one layout and one key derivation through CreateAes, so both must
 * agree on SaltSize, Iterations and the 32-byte key; changing any of them leaves earlier outputs
 * undecryptable.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lorveza.Com.THS.Security
{
    /// <summary>
    /// AES-256 encryption of a string with a key derived from a pass phrase (PBKDF2). The
    /// Base64 result holds the random salt, the random IV and the cipher text, in that order.
    /// </summary>
    public static class StringCipher
    {
        const int SaltSize = 16;
        const int Iterations = 10000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            // A fresh salt per call means the same text and pass phrase give a different result
            // every time.
            var salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            using (var aes = CreateAes(passPhrase, salt))
            {
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(salt, 0, salt.Length);
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    // The inner using closes the CryptoStream before ToArray, which writes the
                    // final padded block; ToArray still works on the now closed MemoryStream.
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(bytes, 0, bytes.Length);
                    }
                    // Example: "hello" is 5 UTF-8 bytes, padded to one 16-byte block, so 16 salt +
                    // 16 IV + 16 cipher bytes = 48 bytes, or 64 Base64 characters.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            var all = Convert.FromBase64String(cipherText);
            var salt = new byte[SaltSize];
            Array.Copy(all, 0, salt, 0, SaltSize);
            using (var aes = CreateAes(passPhrase, salt))
            {
                // BlockSize is 128 bits for AES, so the IV is 16 bytes and the cipher text starts
                // at offset 32.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(all, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                int offset = SaltSize + iv.Length;
                using (var ms = new MemoryStream(all, offset, all.Length - offset))
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        static Aes CreateAes(string passPhrase, byte[] salt)
        {
            var aes = Aes.Create();
            using (var keyBytes = new Rfc2898DeriveBytes(passPhrase, salt, Iterations))
            {
                // 32 bytes make a 256-bit key, which sets the AES key size.
                aes.Key = keyBytes.GetBytes(32);
            }
            return aes;
        }
    }
}
