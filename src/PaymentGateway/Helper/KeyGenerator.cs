/*
 * Joins inputs with '_', removes hyphens and Base64-encodes the UTF-8 bytes, e.g. ("a-b", 5) gives
 * "ab_5", then "YWJfNQ==".
 */
using System;
using System.Text;

namespace PaymentGateway.Helper
{
    internal class KeyGenerator
    {
        public static string NewKey(params object[] inputs)
        {
            string key = String.Join("_", inputs).Replace("-", "");
            byte[] str = Encoding.UTF8.GetBytes(key);
            return Convert.ToBase64String(str);
        }
    }
}
