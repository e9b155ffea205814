using System;

namespace Zentelix.Mars.AutoUpdate
{
    /// <summary>
    /// 文件下载进度变更事件数据
    /// </summary>
    public class FilesDownloadEventArgs : EventArgs
    {
        /// <summary>
        /// 总数
        /// </summary>
        public int Total { get; private set; }

        /// <summary>
        /// 已经下载完毕的文件数
        /// </summary>
        public int Downloaded { get; private set; }

        /// <summary>
        /// 正在下载的文件序号
        /// </summary>
        public int Downloading { get; private set; }

        /// <summary>
        /// 正在下载的文件名称
        /// </summary>
        public string DownloadingFile { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="total"></param>
        /// <param name="downloaded"></param>
        /// <param name="downloading"></param>
        /// <param name="downloadingFile"></param>
        public FilesDownloadEventArgs(int total, int downloaded, int downloading, string downloadingFile)
        {
            // Values are stored as given, with no range checks. ProgramDownloader turns Downloaded
            // and Total into a percentage and handles a Total of 0 itself.
            DownloadingFile = downloadingFile;

            Downloading = downloading;

            Downloaded = downloaded;

            Total = total;
        }
    }
}
