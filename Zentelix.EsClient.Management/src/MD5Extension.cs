using System.Security.Cryptography;
using System.Text;

namespace Zentelix.EsClient.Management
{
    static class MD5Extension
    {
        /// <summary>
        /// The MD5 of the UTF-8 bytes of the text, as 32 lower-case hex digits.
        /// </summary>
        public static string GetHashString(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
