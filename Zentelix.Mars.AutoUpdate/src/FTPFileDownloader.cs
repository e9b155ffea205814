/*
 * Downloads one file over FTP into a local path, writing first to a sibling file with a
 * .downloading suffix and renaming it only after the transfer completes. Start returns early when
 * the target already exists. Otherwise it calls DownloadFileFromFTP, which streams the response
 * into the temporary file and gets a fresh request from CreateRequest for each retry. Failed
 * attempts are retried after a growing pause. Any exception leaving Start is wrapped in an
 * UpdateException that carries the source, target, consult path and MD5.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Zentelix.Mars.AutoUpdate
{
    /// <summary>
    /// 文件下载器，用于从FTP服务器端自动下载文件。
    /// </summary>
    public class FTPFileDownloader
    {
        /// <summary>
        /// 临时的文件名后缀。
        /// </summary>
        private const string TemporyFileName = ".downloading";
        /// <summary>
        /// 指定发生错误时重试次数。
        /// 重试3次以后就不再重试，而是抛出错误。
        /// </summary>
        private const int MaxErrorCount = 3;
        /// <summary>
        /// 错误发生以后，重新尝试之前的等待时间。
        /// 如果连续遇到错误，等待时间将进行累加。
        /// </summary>
        private const int WatiPeriodTime = 10 * 1000;

        /// <summary>
        /// 构造一个新的实例对象。
        /// </summary>
        /// <param name="sourceUri">FTP服务器端要下载文件的URL地址。</param>
        /// <param name="proxyAddress">FTP服务器端设置的代理地址。</param>
        /// <param name="targetPath">要保存到本地文件的路径。</param>
        public FTPFileDownloader(Uri sourceUri, string proxyAddress, string targetPath, string nm, string pd)
            : this(sourceUri, proxyAddress, targetPath, null, null, nm, pd)
        {
        }

        /// <summary>
        /// 构造一个新的实例对象。
        /// </summary>
        /// <param name="sourceUri">要下载文件的URL地址。</param>
        /// <param name="proxyAddress">FTP服务器端设置的代理地址。</param>
        /// <param name="targetPath">要保存到本地文件的路径。</param>
        /// <param name="localConsultPath">如果文件已存在，则通谌此路径的相对路径判断是否相同。</param>
        /// <param name="md5">目标文件的MD5校验磁。</param>
        public FTPFileDownloader(Uri sourceUri, string proxyAddress, string targetPath, string localConsultPath, string md5, string nm, string pd)
        {
            // A null or empty target is rejected before any other check, since every later step
            // derives the temporary file name from it.
            if (string.IsNullOrEmpty(targetPath))
            {
                throw new ArgumentNullException("targetPath");
            }

            if (!AutoUpdateUtils.IsPath(targetPath))
            {
                throw new ArgumentException("IsNotPath", "targetPath");
            }

            // The consult path is optional: null or empty passes, and only a non-empty value must
            // satisfy AutoUpdateUtils.IsPath.
            if (!(string.IsNullOrEmpty(localConsultPath) || AutoUpdateUtils.IsPath(localConsultPath)))
            {
                throw new ArgumentException("IsNotPath", "localConsultPath");
            }
            this.SourceUri = sourceUri;
            this.TargetPath = targetPath;
            this.LocalConsultPath = localConsultPath;
            // The MD5 is stored as given and only passed on into FileDownloadResult and the error
            // text; this class never compares it with the downloaded bytes.
            this.MD5 = md5;
            this.ProxyAddress = proxyAddress;
            // NM and PD are later handed to NetworkCredential as its two arguments for every FTP
            // request.
            this.NM = nm;
            this.PD = pd;
        }

        /// <summary>
        /// 获取用于下载的FTP服务端要下载文件的URL地址。
        /// </summary>
        public Uri SourceUri
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取要保存到本地文件的路径。
        /// </summary>
        public string TargetPath
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取要判断文件是否已下载的参照路径。
        /// </summary>
        public string LocalConsultPath
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取文件的MD5校验码。
        /// </summary>
        public string MD5
        {
            get;
            private set;
        }

        /// <summary>
        /// Null or empty means no proxy is set on the request; any other value becomes a WebProxy
        /// in CreateRequest.
        /// </summary>
        public string ProxyAddress
        {
            get;
            private set;
        }

        public string NM
        {
            get;
            private set;
        }

        public string PD
        {
            get;
            private set;
        }

        /// <summary>
        /// 开始下载该文件。
        /// 如果目标文件已经存在，则不再下载。
        /// </summary>
        /// <returns>下载结果的信息包。</returns>
        public FileDownloadResult Start()
        {
            try
            {
                // 确保目标文件的路径是存在的。
                AutoUpdateUtils.IssuePathExist(this.TargetPath);
                // For a target of a.dll the bytes go to a.dll.downloading until the download
                // finishes.
                string temporaryFile = this.TargetPath + FTPFileDownloader.TemporyFileName;

                // 目标文件已存在的话就不需要再下载了。
                if (File.Exists(TargetPath))
                {
                    // An existing target short-circuits the download with type Existed, and its
                    // content is not checked here.
                    return new FileDownloadResult(FileDownloadType.Existed, this.SourceUri.AbsoluteUri, this.TargetPath, this.LocalConsultPath, this.MD5);
                }

                // 直接从FTP服务器进行下载。
                DownloadFileFromFTP(this.SourceUri, this.ProxyAddress, temporaryFile, this.NM, this.PD);
                // 文件下载完成以后，为了防止其他操作误操作未下载完成的文件，所以需要把文件重命名。
                File.Move(temporaryFile, this.TargetPath);

                // This is reached only after the rename succeeded, so Existed and DownloadFromFTP
                // are the only types Start returns.
                return new FileDownloadResult(FileDownloadType.DownloadFromFTP, this.SourceUri.AbsoluteUri, this.TargetPath, this.LocalConsultPath, this.MD5);
            }
            catch (Exception ex)
            {
                // Any failure, including the rethrow after the last failed attempt or a failed
                // rename, is reported with the source URL, target, consult path, MD5 and inner
                // message, and the original exception is kept as the inner exception.
                string description = string.Format("Download File([SourceUrl {0}] [TargetPath {1}] [LocalConsultPath {2}] [MD5 {3}]) Error:{4}",
                    this.SourceUri.AbsoluteUri,
                    this.TargetPath,
                    this.LocalConsultPath,
                    this.MD5,
                    ex.Message);

                throw new UpdateException(description, ex);
            }
        }

        private static void DownloadFileFromFTP(Uri sourceUri, string proxyAddress, string targetPath, string nm, string pd)
        {
            Stream responseStream = null;
            FileStream fs = null;
            FtpWebResponse response = null;
            long fileOffset = 0;
            try
            {
                FtpWebRequest request = CreateRequest(sourceUri, proxyAddress, nm, pd);

                // Counts failed attempts and drives both the retry limit and the growing wait.
                int errorCount =0;

                // 初始化完请求对象以后，就开始下载文件。
                // 从本地临时文件已有的长度处继续下载。
                // 出错时删除临时文件并重试，达到最大重试次数后抛出错误。
                while (true)
                {
                    try
                    {
                        // On a retry the partial temporary file is deleted and a new request is
                        // built, so a retry restarts from byte zero rather than resuming.
                        if (errorCount > 0)
                        {
                            File.Delete(targetPath);
                            request = CreateRequest(sourceUri, proxyAddress, nm, pd);
                        }
                        // Append mode creates the file if it is absent and puts writes at its end,
                        // so fs.Length is the number of bytes already on disk.
                        fs = new FileStream(targetPath, FileMode.Append);
                        fileOffset = fs.Length;
                        // On the first attempt a temporary file left by an earlier run is resumed:
                        // with 2048 bytes present, the server is asked to start at offset 2048.
                        // After a deletion on retry the offset is 0.
                        request.ContentOffset = fileOffset;
                        response = (FtpWebResponse)request.GetResponse();
                        responseStream = response.GetResponseStream();
                        // The response is copied in 512-byte chunks until Read returns 0, which
                        // marks the end of the stream.
                        int bufferLength = 512;
                        byte[] buffer = new byte[bufferLength];
                        int n = responseStream.Read(buffer, 0, buffer.Length);
                        while (n > 0)
                        {
                            fs.Write(buffer, 0, n);

                            n = responseStream.Read(buffer, 0, buffer.Length);
                        }

                        // The loop ends normally only here, after the stream reached its end
                        // without an exception.
                        break;
                    }
                    catch (Exception ex)
                    {
                        errorCount++;
                        // MaxErrorCount is 3, so the third failure rethrows and there are at most
                        // three attempts in total.
                        if (errorCount == FTPFileDownloader.MaxErrorCount)
                        {
                            throw;
                        }

                        // The pause grows linearly: 10,000 ms after the first failure and 20,000
                        // ms after the second.
                        Thread.Sleep(FTPFileDownloader.WatiPeriodTime * errorCount);
                    }
                    finally
                    {
                        // Closing after every attempt frees the file handle before the next
                        // attempt deletes the file, and releases the FTP connection.
                        if (response != null)
                            response.Close();
                        if (responseStream != null)
                        {
                            responseStream.Close();
                        }
                        if (fs != null)
                        {
                            fs.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows unchanged, keeping the original stack trace, so Start can wrap the
                // exception.
                throw;
            }
            finally
            {
                // Closes whatever the last attempt left referenced when the method exits.
                if (response != null)
                    response.Close();
                if (responseStream != null)
                {
                    responseStream.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// A sent request can't be sent again, so each attempt gets a new one.
        /// </summary>
        private static FtpWebRequest CreateRequest(Uri sourceUri, string proxyAddress, string nm, string pd)
        {
            FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(sourceUri);
            // 使用指定的用户名和密码。
            request.Credentials = new NetworkCredential(nm, pd);
            // Credentials are always set, while a proxy is applied only when an address was given.
            if (!string.IsNullOrEmpty(proxyAddress))
            {
                WebProxy proxy = new WebProxy(proxyAddress);
                request.UseDefaultCredentials = false;
                request.Proxy = proxy;
            }
            // 下载时设置请求的方法为下载文件。
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            // 二进制流模式。
            request.UseBinary = true;
            // With KeepAlive off, the control connection is closed after the request, so attempts
            // share no connection.
            request.KeepAlive = false;
            return request;
        }

        /// <summary>
        /// Web counterpart of the FTP download: one WebClient serves all attempts, the same
        /// optional proxy is applied, and the file is written straight to targetPath with no offset
        /// or resume.
        /// </summary>
        private static void DownloadFileFromWeb(Uri sourceUri, string proxyAddress, string targetPath)
        {
            using (WebClient client = new WebClient())
            {
                if (!string.IsNullOrEmpty(proxyAddress))
                {
                    WebProxy proxy = new WebProxy(proxyAddress);
                    client.UseDefaultCredentials = false;
                    client.Proxy = proxy;
                }

                int errorCount = 0;
                while (true)
                {
                    try
                    {
                        client.DownloadFile(sourceUri, targetPath);
                        break;
                    }
                    catch
                    {
                        // Same limit as the FTP path: the third failure rethrows, and the earlier
                        // ones wait 10,000 ms, then 20,000 ms, before the next try.
                        errorCount++;
                        if (errorCount == FTPFileDownloader.MaxErrorCount)
                        {
                            throw;
                        }
                    }

                    Thread.Sleep(FTPFileDownloader.WatiPeriodTime * errorCount);
                }
            }
        }
    }
}
