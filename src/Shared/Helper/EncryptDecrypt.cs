/*
 * Encrypts any object as JSON into Base64 text and back. Both directions derive the key the same
 * way from the key text. Encrypt writes the fresh IV ahead of the cipher bytes, and Decrypt reads
 * it back from there. Decrypt returns null on any failure instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Helper
{
    public interface IEncryptDecrypt
    {
        string EncryptString(string key, object value);
        T Decrypt<T>(string key, string text) where T : class;
    }

    /// <summary>
    /// AES-256-CBC over the object's JSON, keyed by the SHA-256 of the key text; a random IV leads the Base64 text.
    /// </summary>
    public class EncryptDecrypt : IEncryptDecrypt
    {
        public string EncryptString(string key, object value)
        {
            using (var aes = Create(key))
            using (var output = new MemoryStream())
            {
                // The IV goes first, so the layout is 16 IV bytes followed by the cipher text.
                // Example: 20 bytes of JSON pad to 32, plus 16 gives 48 bytes, or 64 Base64
                // characters.
                output.Write(aes.IV, 0, aes.IV.Length);
                // Disposing the CryptoStream writes the final padded block. That is why ToArray
                // comes after this block; ToArray still works on the MemoryStream that the
                // disposal closes.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public T Decrypt<T>(string key, string text) where T : class
        {
            try
            {
                // Bad Base64, a text under 16 bytes, a padding error from a wrong key or altered
                // data, and JSON that does not fit T all end in the catch.
                var data = Convert.FromBase64String(text);
                using (var aes = Create(key))
                {
                    var iv = new byte[16];
                    Array.Copy(data, iv, 16);
                    // This replaces the random IV that Create generated with the one stored in the
                    // text.
                    aes.IV = iv;
                    var plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                    return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(plain));
                }
            }
            catch (Exception exception)
            {
                Logger.Error("EncryptDecrypt->Decrypt", exception);
                return null;
            }
        }

        private static Aes Create(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                // SHA-256 always yields 32 bytes, so any key text gives a 256-bit AES key.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            aes.GenerateIV();
            return aes;
        }
    }
}
