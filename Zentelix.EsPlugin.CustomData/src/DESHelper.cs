/*
 * Encrypts and decrypts strings with DES, using the same ASCII key bytes as both key and IV, and
 * writes the ciphertext as uppercase hex. The connection-string methods change only the Password
 * value and rebuild the rest through SqlConnectionStringBuilder. EncryptConnStr first tries to
 * decrypt, so a password that already decrypts is not encrypted a second time.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Data.SqlClient;

namespace Zentelix.EsPlugin.CustomData
{
    /// <summary>
    /// BDE加解密辅助类
    /// </summary>
    public static class DESHelper
    {
        /// <summary>
        /// Encrypt and Decrypt both read this key, and its ASCII bytes become both the DES key and
        /// the IV. It must encode to exactly 8 bytes, or the Key setter throws.
        /// </summary>
        private static string zentelixkey = "CHANGEME";

        /// <summary>
        /// 对数据库连接字符串齐全的连接字符串进行加密
        /// </summary>
        /// <param name="pConnStr">包含完整配置的数据库连接字符串</param>
        /// <returns>加密后的连接字符串</returns>
        public static string EncryptConnStr(string pConnStr)
        {
            var connStrBuilder = new SqlConnectionStringBuilder(pConnStr);
            try
            {
                // A password that decrypts without throwing counts as already encrypted and is
                // left as it is. Plain text usually fails here: "abc" parses to one byte, which is
                // not a whole 8-byte block, so FlushFinalBlock throws and the catch encrypts it.
                Decrypt(connStrBuilder.Password);
            }
            catch
            {
                connStrBuilder.Password = Encrypt(connStrBuilder.Password);
            }
            return connStrBuilder.ToString();
        }

        /// <summary>
        /// 对数据库连接字符串齐全的加密的连接字符串进行解密
        /// </summary>
        /// <param name="pConnStr">包含完整配置的数据库加密连接字符串</param>
        /// <returns>解密后的连接字符串</returns>
        public static string DecryptConnStr(string pConnStr)
        {
            var connStrBuilder = new SqlConnectionStringBuilder(pConnStr);
            try
            {
                // Any failure here is swallowed, such as non-hex text or a wrong block length, so
                // a plain-text password passes through unchanged.
                connStrBuilder.Password = Decrypt(connStrBuilder.Password);
            }
            catch
            {
            }
            return connStrBuilder.ToString();
        }

        /// <summary>
        /// 字符串加密
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <returns></returns>
        public static string Encrypt(string pToEncrypt)
        {
            var mDESCryptoProvider = new DESCryptoServiceProvider();
            var inputByteArray = Encoding.Default.GetBytes(pToEncrypt);
            mDESCryptoProvider.Key = Encoding.ASCII.GetBytes(zentelixkey);
            mDESCryptoProvider.IV = Encoding.ASCII.GetBytes(zentelixkey);
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms,
                mDESCryptoProvider.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // PKCS7 padding makes the output a whole number of 8-byte blocks: 5 input bytes give 8
            // cipher bytes, and 8 give 16.
            cs.FlushFinalBlock();
            var sb = new StringBuilder();
            foreach (var b in ms.ToArray())
            {
                // Each byte becomes two uppercase hex digits, so 16 cipher bytes make a
                // 32-character string, the form Decrypt parses.
                sb.AppendFormat("{0:X2}", b);
            }
            sb.ToString();
            return sb.ToString();
        }

        /// <summary>
        /// 字符串解密
        /// </summary>
        /// <param name="pToDecrypt"></param>
        /// <returns></returns>
        public static string Decrypt(string pToDecrypt)
        {
            var mDESCryptoProvider = new DESCryptoServiceProvider();
            // The input is read as hex pairs. Length/2 rounds down, so an odd trailing character
            // is dropped, and a non-hex pair throws FormatException.
            var inputByteArray = new byte[pToDecrypt.Length/2];
            for (var i = 0; i < pToDecrypt.Length/2; i++)
            {
                var intValue = Convert.ToInt32(pToDecrypt.Substring(i*2, 2), 16);
                inputByteArray[i] = (byte) intValue;
            }
            mDESCryptoProvider.Key = Encoding.ASCII.GetBytes(zentelixkey);
            mDESCryptoProvider.IV = Encoding.ASCII.GetBytes(zentelixkey);
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, mDESCryptoProvider.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            var sb = new StringBuilder();
            // Decoding uses Encoding.Default, as Encrypt does, so text round-trips only under the
            // same default encoding.
            return Encoding.Default.GetString(ms.ToArray());
        }
    }
}
