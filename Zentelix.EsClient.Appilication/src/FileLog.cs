using System;
using System.IO;
using System.Text;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Writes the client's operation and exception logs to Logs\yyyyMMdd\&lt;name&gt;.log.
    /// </summary>
    public class FileLog
    {
        private const string DefaultLogName = "EsClient";
        private static readonly object _lock = new object();

        public static void LogException(string content, Exception ex)
        {
            LogException(DefaultLogName, content, ex);
        }

        public static void LogException(string logName, string content, Exception ex)
        {
            Write(logName, "Exception", ex == null ? content : content + Environment.NewLine + ex);
        }

        public static void LogOperation(string content)
        {
            LogOperation(DefaultLogName, content);
        }

        public static void LogOperation(string logName, string content)
        {
            Write(logName, "Operation", content);
        }

        private static void Write(string logName, string kind, string content)
        {
            try
            {
                string path = Path.Combine(PathUtils.LogPath, (string.IsNullOrEmpty(logName) ? DefaultLogName : logName) + ".log");
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, kind, content, Environment.NewLine);
                lock (_lock)
                {
                    File.AppendAllText(path, line, new UTF8Encoding(false));
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the caller.
            }
        }
    }
}
