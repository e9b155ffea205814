/*
 * Fetches one file to a local path, choosing the cheapest source in order: a file already at the
 * target, a copy of a local file whose MD5 matches, or a web download with retries. Web downloads
 * go to a temporary sibling file and are moved into place only after the optional MD5 check
 * passes, so the target path only ever holds a finished file. Any failure is rethrown as an
 * UpdateException whose message lists the URL, paths and MD5.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Net.NetworkInformation;

namespace Zentelix.Mars.AutoUpdate
{
    /// <summary>
    /// 文件下载器
    /// </summary>
    public class FileDownloader
    {
        #region 字段

        /// <summary>
        /// Appended to TargetPath to name the temporary download file, e.g. "a.dll" becomes
        /// "a.dll.downloading".
        /// </summary>
        const string TemporyFileName = ".downloading";
        /// <summary>
        /// Total web attempts before the last error is rethrown.
        /// </summary>
        const int MaxErrorCount = 3;
        /// <summary>
        /// Base wait in milliseconds, multiplied by the failure count: 10 s after the first
        /// failure, 20 s after the second, then the third failure throws.
        /// </summary>
        const int WatiPeriodTime = 10000;
        #endregion

        #region 属性

        /// <summary>
        /// 目标文件远程源路径
        /// </summary>
        public string SourceUrl { get; private set; }

        /// <summary>
        /// 单个下载文件放置的本地路径
        /// </summary>
        public string TargetPath { get; private set; }

        /// <summary>
        /// 本地已经存在的文件的路径
        /// </summary>
        public string LocalConsultPath { get; private set; }

        /// <summary>
        /// 单个下载文件的MD5值
        /// </summary>
        public string MD5 { get; private set; }

        /// <summary>
        /// 代理伺服器
        /// </summary>
        public string ProxyAddress { get; private set; }
        #endregion

        #region 构造函数
        /// <summary>
        /// 文件下载器
        /// </summary>
        /// <param name="sourceUrl">目标文件远程源路径</param>        
        /// <param name="targetPath">单个下载文件放置的本地路径</param>
        public FileDownloader(string sourceUrl, string proxyAddress, string targetPath)
            : this(sourceUrl, proxyAddress, targetPath, null, null)
        {
        }

        /// <summary>
        /// 文件下载器
        /// </summary>
        /// <param name="sourceUrl">目标文件远程源路径</param>        
        /// <param name="targetPath">单个下载文件放置的本地路径</param>
        /// <param name="localConsultPath">本地已经存在的文件的路径</param>
        /// <param name="md5">单个下载文件的MD5值</param>
        public FileDownloader(string sourceUrl, string proxyAddress, string targetPath, string localConsultPath, string md5)
        {
            // sourceUrl and targetPath are required; localConsultPath and md5 may be empty, while
            // proxyAddress is not checked at all.
            if (string.IsNullOrEmpty(sourceUrl))
                throw new ArgumentNullException("sourceUrl");

            if (!AutoUpdateUtils.IsUrl(sourceUrl))
                throw new ArgumentException("IsNotUrl", "sourceUrl");

            if (string.IsNullOrEmpty(targetPath))
                throw new ArgumentNullException("targetPath");

            if (!AutoUpdateUtils.IsPath(targetPath))
                throw new ArgumentException("IsNotPath", "targetPath");

            // The consult path is checked only when given, since without it the local-copy step is
            // skipped by an empty MD5.
            if (!string.IsNullOrEmpty(localConsultPath) && !AutoUpdateUtils.IsPath(localConsultPath))
                throw new ArgumentException("IsNotPath", "localConsultPath");

            SourceUrl = sourceUrl;
            TargetPath = targetPath;
            LocalConsultPath = localConsultPath;
            MD5 = md5;
            ProxyAddress = proxyAddress;
        }
        #endregion

        /// <summary>
        /// 开始下载
        /// </summary>
        /// <returns></returns>
        public FileDownloadResult Start()
        {
            try
            {
                AutoUpdateUtils.IssuePathExist(TargetPath);

                #region 现删除临时下载文件
                // A leftover temporary file, such as one kept after an MD5 mismatch, is removed
                // before any new attempt.
                string temporyFileNanme = TargetPath + TemporyFileName;
                if (File.Exists(temporyFileNanme))
                    File.Delete(temporyFileNanme);
                #endregion

                #region 文件已经存在
                // An existing target is accepted as is, without comparing its MD5.
                if (File.Exists(TargetPath))
                    return new FileDownloadResult(FileDownloadType.Existed, SourceUrl, TargetPath, LocalConsultPath, MD5);
                #endregion

                #region 从本地获取文件
                // Copying is tried only when an expected MD5 is known and the consult file's hash
                // equals it.
                if (!string.IsNullOrEmpty(MD5) && (AutoUpdateUtils.ComputeMD5IgnoreError(this.LocalConsultPath) == this.MD5))
                {
                    File.Copy(LocalConsultPath, TargetPath);
                    return new FileDownloadResult(FileDownloadType.CopyFromLocal, SourceUrl, TargetPath, LocalConsultPath, MD5);
                }
                #endregion

                #region 否则从远程获取
                // Downloads into the temporary file rather than TargetPath, so an interrupted
                // download never leaves a target that the Existed check would accept.
                DownloadFileFromWeb(SourceUrl, ProxyAddress, temporyFileNanme);
                // With no MD5 given, any downloaded content is accepted.
                if (!string.IsNullOrEmpty(MD5) && AutoUpdateUtils.ComputeMD5IgnoreError(temporyFileNanme) != this.MD5)
                {
                    string message = string.Format("Download File([SourceUrl {0}] [TargetPath {1}] [LocalConsultPath {2}] [MD5 {3}]) Error:{4}",
                        SourceUrl, TargetPath, LocalConsultPath, MD5, "MD5 Not Match");
                    // The outer catch wraps this exception again, so callers see an
                    // UpdateException whose inner exception is this one.
                    throw new UpdateException(message);
                }
                // The file reaches its final name only after verification.
                File.Move(temporyFileNanme, TargetPath);
                return new FileDownloadResult(FileDownloadType.DownloadFromWeb, SourceUrl, TargetPath, LocalConsultPath, MD5);
                #endregion
            }
            catch (Exception ex)
            {
                string message = string.Format("Download File([SourceUrl {0}] [TargetPath {1}] [LocalConsultPath {2}] [MD5 {3}]) Error:{4}",
                    SourceUrl, TargetPath, LocalConsultPath, MD5, ex.Message);
                throw new UpdateException(message, ex);
            }
        }

        /// <summary>
        /// 真正的从Web服务器上下载文件
        /// </summary>
        /// <param name="sourceUrl"></param>
        /// <param name="proxyAddress"></param>
        /// <param name="targetPath"></param>
        private static void DownloadFileFromWeb(string sourceUrl, string proxyAddress, string targetPath)
        {
            // One WebClient is reused for every retry of this download.
            using (WebClient wc = new WebClient())
            {
                // Without a proxy address the WebClient keeps its default proxy settings.
                if (!string.IsNullOrEmpty(proxyAddress))
                {
                    WebProxy proxy = new WebProxy(proxyAddress);
                    wc.UseDefaultCredentials = false;
                    wc.Proxy = proxy;
                }
                
                int errorCount = 0;
                while (true)
                {
                    try
                    {
                        wc.DownloadFile(sourceUrl, targetPath);
                        break;
                    }
                    catch
                    {
                        errorCount++;
                        // The original exception is rethrown on the third failure, so no sleep
                        // follows it.
                        if (errorCount == MaxErrorCount) throw;
                    }
                    // Reached only after a failed attempt, because success breaks out of the loop
                    // first.
                    Thread.Sleep(WatiPeriodTime * errorCount);
                }
            }
        }
    }
}
