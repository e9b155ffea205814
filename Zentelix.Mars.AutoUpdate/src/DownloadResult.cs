using System.Collections.ObjectModel;

namespace Zentelix.Mars.AutoUpdate
{
    /// <summary>
    /// Filled by ProgramDownloader.Start. When no newer version exists, only RunningVersion,
    /// RemoteVersion and the flag are set. The paths, the manifest, the file list and
    /// DownloadedVersion then stay null.
    /// </summary>
    public sealed class DownloadResult
    {
        #region 属性

        /// <summary>
        /// 版本是否为最新，并已经下载
        /// </summary>
        public bool HasLastVersionAndDownloaded { get; set; }

        /// <summary>
        /// 当前本机版本
        /// </summary>
        public string RunningVersion { get; set; }

        /// <summary>
        /// 远程服务器上的最新版本
        /// </summary>
        public string RemoteVersion { get; set; }

        /// <summary>
        /// 下载的版本
        /// </summary>
        public string DownloadedVersion { get; set; }

        /// <summary>
        /// 当前运行程序的路径
        /// </summary>
        public string RunningPath { get; set; }

        /// <summary>
        /// 获取源程序放置到哪里的路径
        /// </summary>
        public string TargetPath { get; set; }

        /// <summary>
        /// 文件清单
        /// </summary>
        public FileManifest FileManifest { get; set; }

        /// <summary>
        /// 已下载的文件说明
        /// </summary>
        public Collection<FileDownloadResult> DownloadedFiles { get; set; }

        #endregion
    }
}
