namespace Zentelix.Mars.AutoUpdate
{
    /// <summary>
    /// Existed is 0, so a default value of this type means the file was already present.
    /// </summary>
    public enum FileDownloadType
    {
        /// <summary>
        /// 文件已存在。
        /// </summary>
        Existed = 0,
        /// <summary>
        /// 从Web服务器下载文件。
        /// </summary>
        DownloadFromWeb,
        /// <summary>
        /// 从FTP服务器下载文件。
        /// </summary>
        DownloadFromFTP,
        /// <summary> 
        /// 从本地拷贝文件。
        /// </summary>
        CopyFromLocal,
    }
}
