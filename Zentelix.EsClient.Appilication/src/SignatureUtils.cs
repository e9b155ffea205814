using System;
using System.Security.Cryptography;
using System.Text;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Checks the signature of a dispatch message: Base64 of HMAC-SHA256 over the UTF-8 message,
    /// keyed with this client's EsAccount from its licence.
    /// </summary>
    public static class SignatureUtils
    {
        public static bool VerifySignature(string signature, string message)
        {
            if (string.IsNullOrEmpty(signature) || message == null)
                return false;
            string key;
            try
            {
                key = LicenseUtils.ReadEsLicense().EsAccount;
            }
            catch (Exception ex)
            {
                FileLog.LogException("SignatureUtils", "ReadEsLicense", ex);
                return false;
            }
            if (string.IsNullOrEmpty(key))
                return false;
            return string.Equals(Sign(message, key), signature, StringComparison.Ordinal);
        }

        public static string Sign(string message, string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
            }
        }
    }
}
