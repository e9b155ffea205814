using System;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Downloads files over HTTP or FTP and reports each download through its events.
    /// </summary>
    public interface IDataDownloadService
    {
        event EventHandler<FileDownloadEventArgs> DownloadStarted;

        event EventHandler<FileDownloadEventArgs> DownloadSuccessed;

        event EventHandler<FileDownloadEventArgs> DownloadFailed;

        void RequestDownload(string key, Uri sourceUri, string targetPath, string localConsultPath, string fileName, string nm, string pd, object customData);
    }
}
