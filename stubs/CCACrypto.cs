// Stand-in for the gateway's CCA.Util.CCACrypto kit (not served on NuGet), in the gateway's format:
// AES-128-CBC, key = MD5 of the working key, IV = bytes 0x00..0x0F, PKCS7 padding, cipher text as lowercase hex.
using System;
using System.Security.Cryptography;
using System.Text;

namespace CCA.Util
{
    public class CCACrypto
    {
        public string Encrypt(string plainText, string workingKey)
        {
            using (var aes = Create(workingKey))
            {
                var plain = Encoding.UTF8.GetBytes(plainText);
                var cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return BitConverter.ToString(cipher).Replace("-", "").ToLowerInvariant();
            }
        }

        public string Decrypt(string encText, string workingKey)
        {
            using (var aes = Create(workingKey))
            {
                var cipher = new byte[encText.Length / 2];
                for (int i = 0; i < cipher.Length; i++)
                {
                    cipher[i] = Convert.ToByte(encText.Substring(i * 2, 2), 16);
                }
                var plain = aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes Create(string workingKey)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var md5 = MD5.Create())
            {
                aes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(workingKey));
            }
            aes.IV = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
            return aes;
        }
    }
}
