/*
 * Appends timestamped log entries to one text file in the system temp folder, shared by the whole
 * process. Both Log overloads build the text and pass it to InnerWrite. Under a lock, InnerWrite
 * makes sure the folder and file exist and then appends; any failure while writing is dropped. The
 * exception overload flattens the whole inner-exception chain into the entry.
 */
using System;
using System.IO;
using System.Text;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 日志的类
    /// </summary>
    internal static class FileLog
    {
        /// <summary>
        /// 随机数生成器
        /// </summary>
        private static readonly Random random = new Random(DateTime.Now.Millisecond);
        /// <summary>
        /// Computed once when the type is initialized, so every write in a run goes to this one
        /// file; its name carries the hour and the fraction of a second.
        /// </summary>
        private static readonly string _logFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("EsCloudInstall.{0}.txt", DateTime.Now.ToString("yyyyMMddHH.ffff"), random.Next(1000, 9999)));
        /// <summary>
        /// Held across the existence check and the append so entries written at the same time do
        /// not interleave.
        /// </summary>
        private static readonly object _writeLock = new object();
        /// <summary>
        /// Guards only directory creation in the two Issue methods.
        /// </summary>
        private static readonly object _operateLock = new object();

        /// <summary>
        /// 返回文件的名称，同时先判断文件是否存在，如不存在则创建。
        /// </summary>
        internal static string LogFileName
        {
            get
            {
                if (!File.Exists(_logFile))
                {
                    // File.Create returns an open stream; closing it at once releases the handle
                    // before AppendAllText reopens the file.
                    File.Create(_logFile).Close();
                }
                return _logFile;
            }
        }
            

        /// <summary>
        /// 记录日志的方法
        /// </summary>
        /// <param name="message">日志的内容</param>
        internal static void Log(string message)
        {
            InnerWrite(message);
        }

        internal static void Log(string message, Exception error)
        {
            StringBuilder innerText = new StringBuilder();
            innerText.AppendLine(message);
            innerText.AppendLine();
            // Outer exception first; each level of the chain adds its message and stack trace.
            while (error != null)
            {
                innerText.AppendLine(string.Format("{0} : {1}", "Message", error.Message));
                innerText.AppendLine(string.Format("{0} : {1}", "StackTrace ", error.StackTrace));
                error = error.InnerException;
            }
            InnerWrite(innerText.ToString());
        }

        /// <summary>
        /// 写入日志的实际方法
        /// </summary>
        /// <param name="content">日志的内容</param>
        private static void InnerWrite(string content)
        {
            // Catches everything so a logging failure never reaches the caller.
            try
            {
                StringBuilder logText = new StringBuilder();
                logText.AppendLine(string.Format("{0:yyyy-MM-dd HH:mm:ss ffff}:\n{1}", DateTime.Now, content));
                lock (_writeLock)
                {
                    IssueFilePathExist(LogFileName);
                    File.AppendAllText(LogFileName, logText.ToString());
                }
            }
            catch{}
        }

        /// <summary>
        /// 判断文件目录是否存在，如不存在则创建
        /// </summary>
        /// <param name="filePath">文件的完整路径</param>
        internal static void IssueFilePathExist(string filePath)
        {
            FileInfo file = new FileInfo(filePath);
            if (!Directory.Exists(file.DirectoryName))
            {
                // Checked again inside the lock because another thread may have created the
                // directory between the first check and taking the lock.
                lock (_operateLock)
                {
                    if (!Directory.Exists(file.DirectoryName))
                    {
                        Directory.CreateDirectory(file.DirectoryName);
                    }
                }
            }
        }

        /// <summary>
        /// 判断目录是否存在，如不存在则创建
        /// </summary>
        /// <param name="dirPath">文件的目录</param>
        internal static void IssueDirectoryPathExist(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                lock (_operateLock)
                {
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                }
            }
        }
    }

}
