/*
 * Updates a program that lives in version-named folders side by side: the running version is the
 * name of the application's base directory, and the newest version comes from VersionManifest.xml
 * at the source URL. When the remote version is higher, Start takes a named mutex for the target
 * folder, downloads FileManifest.xml into a sibling folder named after that version, and hands the
 * manifest to a FilesDownloader, which reports progress back through this class. Progress is
 * raised as percentages: 5 while reading the remote version, 10 for the file manifest, 10 to 100
 * across the files, and 100 when Start ends. The protected virtual methods let subclasses change
 * how versions, paths and downloaders are obtained.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

using Zentelix.Mars.AutoUpdate.Properties;

namespace Zentelix.Mars.AutoUpdate
{
    /// <summary>
    /// 程式下载器
    /// </summary>
    public class ProgramDownloader
    {
        /// <summary>
        /// Set only while Start is running; a second Start on the same instance during that time
        /// fails, and the finally block clears it so the instance can run again.
        /// </summary>
        AsyncTaskContext _asyncTaskContext;
        #region 属性

        /// <summary>
        /// 远程源路径
        /// </summary>
        public string SourceUrl { get; private set; }

        /// <summary>
        /// 代理服务器地址
        /// </summary>
        public string ProxyAddress { get; private set; }

        #endregion

        #region 事件

        /// <summary>
        /// 程式下载进度变更事件
        /// </summary>
        public event EventHandler<ProgramDownloadEventArgs> ProgramDownloadProgressChanged;

        #endregion

        #region 构造函数

        /// <summary>
        /// 程式下载器（远程源路径）
        /// </summary>
        public ProgramDownloader(string sourceUrl, string proxyAddress)
        {
            if (string.IsNullOrEmpty(sourceUrl))
                throw new ArgumentNullException("sourceUrl");

            if (!AutoUpdateUtils.IsUrl(sourceUrl))
                throw new ArgumentException("IsNotUrl", "sourceUrl");

            SourceUrl = sourceUrl;
            ProxyAddress = proxyAddress;
        }

        #endregion

        #region 虚方法

        /// <summary>
        /// 检查是否需要更新
        /// </summary>
        /// <param name="localVersion">本地版本</param>
        /// <param name="remoteLastVersion">远程最新版本</param>
        /// <returns>
        /// 如果需要更新则返回true
        /// 否则返回false
        /// </returns>
        protected virtual bool CheckUpdate(out string localVersion, out string remoteLastVersion)
        {
            localVersion = GetLocalVersion();
            remoteLastVersion = GetRemoteLastVersion();

            try
            {
                // Version compares numerically, so "1.10.0" counts as newer than "1.2.0" although
                // it sorts lower as text; a null or malformed version, such as a missing manifest,
                // throws here and is wrapped.
                Version localV = new Version(localVersion);
                Version remoteLastV = new Version(remoteLastVersion);

                return (remoteLastV > localV);
            }
            catch (Exception ex)
            {
                throw new UpdateException(string.Format("Download Program : Check Update Error:[SourceUrl={0}] [TargetPath={1}]"
                    , localVersion, remoteLastVersion), ex);
            }
        }

        /// <summary>
        /// 获取当前版本
        /// </summary>
        /// <returns></returns>
        protected virtual string GetLocalVersion()
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory;
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                // Returns the last folder name of the base directory, so the application must run
                // from a folder named like a version, e.g. "1.2.0".
                return dirInfo.Name;
            }
            catch (Exception ex)
            {
                throw new UpdateException("Download Program : Get Local Version Error", ex);
            }
        }

        /// <summary>
        /// 获取远程最新版本
        /// </summary>
        /// <returns></returns>
        protected virtual string GetRemoteLastVersion()
        {
            try
            {
                VersionManifest vm = GetVersionManifest();
                if (vm != null)
                    return vm.LastVersion;

                // A null result reaches CheckUpdate, where parsing it as a Version fails.
                return null;
            }
            catch (Exception ex)
            {
                throw new UpdateException("Download Program : Get Remote Last Version Error", ex);
            }
        }

        /// <summary>
        /// 获取远程源路径
        /// </summary>
        /// <returns></returns>
        protected virtual string GetSourceUrl(string version)
        {
            // Example: version "1.3.0" gives "{SourceUrl}/1.3.0", the folder that holds that
            // version's FileManifest.xml and files.
            return string.Format("{0}/{1}", SourceUrl, version);
        }

        /// <summary>
        /// 获取下载后的放置到本机的路径
        /// </summary>
        /// <returns></returns>
        protected virtual string GetTargetPath(string version)
        {
            // Example: running from "…\App\1.2.0\" with version "1.3.0" gives "…\App\1.3.0", a
            // sibling of the running folder.
            return Path.Combine(AutoUpdateUtils.GetParentPath(AppDomain.CurrentDomain.BaseDirectory), version);
        }

        /// <summary>
        /// 获取局部下载路径
        /// </summary>
        /// <returns></returns>
        protected virtual string GetLocalConslutPath()
        {
            // The running folder is the local source for files whose MD5 matches, letting
            // unchanged files be copied instead of downloaded.
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// 创建文件下载器
        /// </summary>
        /// <param name="sourceUrl"></param>
        /// <param name="targetPath"></param>
        /// <param name="localConsultPath"></param>
        /// <param name="md5"></param>
        /// <param name="proxyAddress"></param>
        /// <returns></returns>
        protected virtual FileDownloader CreateFileDownloader(string sourceUrl, string proxyAddress, string targetPath, string localConsultPath, string md5)
        {
            // Every single-file download in this class, including both manifests, is created
            // through this method.
            return new FileDownloader(sourceUrl, proxyAddress, targetPath, localConsultPath, md5);
        }

        /// <summary>
        /// 创建多文件下载器
        /// </summary>
        /// <param name="fileManifest"></param>
        /// <param name="sourceUrl"></param>
        /// <param name="targetPath"></param>
        /// <param name="localConsultPath"></param>
        /// <param name="proxyAddress"></param>
        /// <returns></returns>
        protected virtual FilesDownloader CreateFilesDownloader(FileManifest fileManifest, string sourceUrl, string proxyAddress, string targetPath, string localConsultPath)
        {
            return new FilesDownloader(fileManifest, sourceUrl, proxyAddress, targetPath, localConsultPath);
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 开始下载
        /// </summary>
        /// <returns></returns>
        public DownloadResult Start(AsyncTaskContext asyncTaskContext)
        {
            if (asyncTaskContext == null)
                throw new ArgumentNullException("asyncTaskContext");

            if (_asyncTaskContext != null)
                throw new UpdateException("Duplicate Start");
            _asyncTaskContext = asyncTaskContext;
            // Set before the try block, so the finally block that clears it runs whenever Start
            // gets past this point.
            _asyncTaskContext.SetStartStatus();

            Mutex mutex = null;

            string targetPath = string.Empty;

            try
            {
                OnProgramDownloadProgressChanged(5, Properties.MsgLibrary.GetRemoteVersion);
                string localVersion;
                string remoteLastVersion;
                // When no newer version exists, the result carries only the two versions; the
                // finally block still raises the 100 percent event.
                if (!CheckUpdate(out localVersion, out remoteLastVersion))
                {
                    DownloadResult r1 = new DownloadResult();
                    r1.RemoteVersion = remoteLastVersion;
                    r1.HasLastVersionAndDownloaded = false;
                    r1.RunningVersion = localVersion;

                    return r1;
                }
                string sourceUrl = GetSourceUrl(remoteLastVersion);
                targetPath = GetTargetPath(remoteLastVersion);
                string localConsultPath = GetLocalConslutPath();

                // Backslashes are removed because Windows treats a backslash in a mutex name as a
                // namespace separator; naming the mutex after the target folder keeps two
                // processes from downloading the same version at once.
                mutex = new Mutex(false, targetPath.Replace("\\", ""));
                // WaitOne with no timeout blocks until any other holder releases the mutex.
                if (!mutex.WaitOne())
                    throw new UpdateException(string.Format("Another Progress Downloading : {0}", targetPath));


                OnProgramDownloadProgressChanged(10, Properties.MsgLibrary.DownloadFileManifest);
                FileManifest fileManifest = GetFileManifest(sourceUrl, targetPath);
                // Files are downloaded into the same folder that received FileManifest.xml.
                Collection<FileDownloadResult> fileDownloadResults = DownloadProgramFiles(fileManifest, sourceUrl, targetPath, localConsultPath);

                DownloadResult r2 = new DownloadResult();
                r2.FileManifest = fileManifest;
                r2.DownloadedFiles = fileDownloadResults;
                r2.RunningPath = localConsultPath;
                r2.RemoteVersion = remoteLastVersion;
                r2.HasLastVersionAndDownloaded = true;
                r2.RunningVersion = localVersion;
                r2.DownloadedVersion = remoteLastVersion;
                r2.TargetPath = targetPath;

                return r2;
            }
            catch
            {
                // Removes the whole version folder so that a later run does not find a stale
                // FileManifest.xml or partial set of files, which FileDownloader would accept as
                // already existing.
                try
                {
                    if (!string.IsNullOrEmpty(targetPath))
                        Directory.Delete(targetPath, true);
                }
                catch
                { }
                // Cleanup errors are swallowed and the original exception is rethrown with its
                // stack trace.
                throw;
            }
            finally
            {
                // The mutex exists only if the update path got that far; the no-update path skips
                // it.
                if (mutex != null)
                    mutex.ReleaseMutex();

                _asyncTaskContext.SetStopStatus();
                _asyncTaskContext = null;

                // Raised on every exit from the try block, including failures and the no-update
                // case.
                OnProgramDownloadProgressChanged(100, Properties.MsgLibrary.Finished);
            }

        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 引发下载进度变更事件
        /// </summary>
        protected virtual void OnProgramDownloadProgressChanged(int percent, string message)
        {
            // The arguments are built even when no handler is attached.
            ProgramDownloadEventArgs args = new ProgramDownloadEventArgs(percent, message);
            if (ProgramDownloadProgressChanged != null)
                ProgramDownloadProgressChanged(this, args);
        }

        /// <summary>
        /// 下载VersionManifest
        /// </summary>
        /// <returns></returns>
        private VersionManifest GetVersionManifest()
        {
            try
            {
                string sourceUrl = string.Format("{0}/{1}", SourceUrl, "VersionManifest.xml");
                // Downloaded beside the version folders and deleted right after reading, because
                // FileDownloader would otherwise return the existing file and the next check would
                // miss a newer version.
                string targetPath = Path.Combine(AutoUpdateUtils.GetParentPath(AppDomain.CurrentDomain.BaseDirectory), "VersionManifest.xml");
                FileDownloader fileDownloader = CreateFileDownloader(sourceUrl, ProxyAddress, targetPath, null, null);
                fileDownloader.Start();

                string content = File.ReadAllText(targetPath);
                File.Delete(targetPath);

                return AutoUpdateUtils.Deserialize<VersionManifest>(content);
            }
            catch (Exception ex)
            {
                throw new UpdateException("Download Program : Get Version Manifest Error", ex);
            }
        }

        /// <summary>
        /// 下载FileManifest
        /// </summary>
        /// <param name="sourceUrl"></param>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        private FileManifest GetFileManifest(string sourceUrl, string targetPath)
        {
            try
            {
                // Unlike the version manifest, this copy stays in the target folder alongside the
                // downloaded files.
                string fileManifestSourceUrl = string.Format("{0}/{1}", sourceUrl, "FileManifest.xml");
                string fileManifestTargetPath = Path.Combine(targetPath, "FileManifest.xml");

                FileDownloader fileDownloader = CreateFileDownloader(fileManifestSourceUrl, ProxyAddress, fileManifestTargetPath, null, null);
                fileDownloader.Start();

                string content = File.ReadAllText(fileManifestTargetPath);

                return AutoUpdateUtils.Deserialize<FileManifest>(content);
            }
            catch (Exception ex)
            {
                throw new UpdateException(string.Format("Download Program : Get File Manifest Error:[SourceUrl={0}] [TargetPath={1}]"
                    , sourceUrl, targetPath), ex);
            }
        }

        /// <summary>
        /// 下载程式文件
        /// </summary>
        /// <param name="fileManifest"></param>
        /// <param name="targetPath">下载后放置目录</param>
        /// <returns></returns>
        private Collection<FileDownloadResult> DownloadProgramFiles(FileManifest fileManifest, string sourceUrl, string targetPath, string localConsultPath)
        {
            //是否取消
            _asyncTaskContext.CheckCancellationPending();

            FilesDownloader filesDownloader;
            filesDownloader = CreateFilesDownloader(fileManifest, sourceUrl, ProxyAddress, targetPath, localConsultPath);
            // Per-file progress is converted by the handler below into this class's percentage
            // events.
            filesDownloader.FilesDownloadProgressChanged += new EventHandler<FilesDownloadEventArgs>(filesDownloader_FilesDownloadProgressChanged);

            // The same task context is passed on so the file downloads observe the same
            // cancellation and status.
            return filesDownloader.Start(_asyncTaskContext);
        }

        private void filesDownloader_FilesDownloadProgressChanged(object sender, FilesDownloadEventArgs e)
        {
            // The file phase spans 10 to 100 percent: 3 of 6 files gives 3 × 90 / 6 + 10 = 55, and
            // an empty manifest stays at 10 to avoid dividing by zero.
            int percent = e.Total == 0 ? 10 : (int)((e.Downloaded * 90) / (e.Total)) + 10;
            string message = string.Format(MsgLibrary.DownloadFile, e.Downloaded, e.Total, e.DownloadingFile);
            OnProgramDownloadProgressChanged(percent, message);
        }
        #endregion
    }
}
