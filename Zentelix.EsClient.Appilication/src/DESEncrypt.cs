/*
 * Encrypts text with DES and returns it as uppercase hexadecimal, and Decrypt reverses that. Both
 * directions derive key and IV identically from a key string, and the one-argument overloads use a
 * fixed built-in key, so text must be decrypted with the key it was encrypted with.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web.Security;
using System.Web;

namespace Zentelix.EsClient.Appilication
{
    public class DESEncrypt
    {
        public DESEncrypt()
        {
        }

        #region DES加密字符串

        /// 加密数据
        /// 待加密字符串
        /// 返回加密串
        public static string Encrypt(string Text)
        {
            return Encrypt(Text, "PLACEHOLDER_DES_KEY");
        }

        /// 加密数据
        /// 待加密字符串
        /// 密钥
        /// 返回加密串
        public static string Encrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray;
            // Encoding.Default is the machine's ANSI code page on .NET Framework, so characters
            // outside it are lost and Decrypt must run under the same default.
            inputByteArray = Encoding.Default.GetBytes(Text);
            // Key and IV are both the ASCII bytes of the first eight characters of the key's MD5
            // hash in hexadecimal, giving the eight bytes DES requires.
            des.Key = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();

            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // Each ciphertext byte becomes two hex digits, so 10 becomes "0A".
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }
        #endregion

        #region DES解密字符串

        /// 解密数据
        /// 待解密字符串
        /// 返回解密后字符串
        public static string Decrypt(string Text)
        {
            return Decrypt(Text, "PLACEHOLDER_DES_KEY");
        }

        /// 解密数据
        /// 待解密字符串
        /// 密钥
        /// 返回解密后字符串
        public static string Decrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            int len;
            // Each pair of hex digits gives one byte; with an odd length the last digit is
            // dropped, so 17 characters yield 8 bytes.
            len = Text.Length / 2;
            byte[] inputByteArray = new byte[len];
            int x, i;
            for (x = 0; x < len; x++)
            {
                i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }
            des.Key = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            try
            {
                // A wrong key or damaged ciphertext makes the final padding check fail here, and
                // that case returns an empty string.
                cs.FlushFinalBlock();
            }
            catch (Exception)
            {
                return "";
            }
            return Encoding.Default.GetString(ms.ToArray());
        }
        #endregion
    }
}
