using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Zentelix.Mars.AutoUpdate
{
    /// <summary>
    /// 自动更新的公用方法
    /// </summary>
    public static class AutoUpdateUtils
    {
        /// <summary>
        /// 是否为http/https/ftp地址
        /// </summary>
        public static bool IsUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp);
        }

        /// <summary>
        /// 是否为合法的本地路径
        /// </summary>
        public static bool IsPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            try
            {
                return Path.IsPathRooted(path) && !string.IsNullOrEmpty(Path.GetFileName(path.TrimEnd('\\', '/')));
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// 确保文件所在的目录存在
        /// </summary>
        public static void IssuePathExist(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// 获取上级目录
        /// </summary>
        public static string GetParentPath(string path)
        {
            return Path.GetDirectoryName(path.TrimEnd('\\', '/'));
        }

        /// <summary>
        /// 反序列化XML
        /// </summary>
        public static T Deserialize<T>(string content)
        {
            using (StringReader reader = new StringReader(content))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// 计算文件MD5，出错时返回null
        /// </summary>
        public static string ComputeMD5IgnoreError(string filePath)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                using (FileStream stream = File.OpenRead(filePath))
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (byte b in md5.ComputeHash(stream))
                        builder.Append(b.ToString("x2"));
                    return builder.ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
