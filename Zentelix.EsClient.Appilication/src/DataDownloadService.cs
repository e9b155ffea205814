/*
 * Downloads one file synchronously on the calling thread and reports progress through three events
 * instead of return values or exceptions. RequestDownload raises DownloadStarted, then picks an
 * FTP or generic downloader by URI scheme and runs it. It then raises either DownloadSuccessed
 * with the result's target path or DownloadFailed with the caught exception. Every event carries
 * the caller's key and customData unchanged, so subscribers can match outcomes to requests. The
 * factory methods are virtual so a subclass can supply its own downloaders.
 */
namespace Zentelix.EsClient.Appilication
{
	using System;
	using System.Diagnostics;

	using Zentelix.Mars.AutoUpdate;

	/// <summary>提供数据下载服务。</summary>
	public class DataDownloadService : Zentelix.Common.ServiceComponent, IDataDownloadService
	{
		#region Private Fields

		/// <summary>
		/// Passed as the log name to FileLog by both logging helpers.
		/// </summary>
		private const string LogFileName = "DataDownloadService";

		/// <summary>
		/// Instance state: each FTP request replaces this downloader, and each other request
		/// replaces the one below.
		/// </summary>
		private FTPFileDownloader _ftpFileownloader;
		private FileDownloader _fileDownloader;
		#endregion

		#region Public Methods

		/// <summary>下载流程相关文件。</summary>
		/// <param name="key">文件下载批次号</param>
		/// <param name="sourceUri">源文件路径</param>
		/// <param name="targetPath">数据包目标路径</param>
		/// <param name="localConsultPath">本地检测路径</param>
		/// <param name="fileName">文件名称</param>
		/// <param name="nm">源账号</param>
		/// <param name="pd">源密码</param>
		/// <param name="customData">与此下载请求关联的自定义传递信息。</param>
		public void RequestDownload(string key, Uri sourceUri, string targetPath, string localConsultPath, string fileName, string nm, string pd, object customData)
		{
			FileDownloadResult result = null;
			// Captured once before any event, so the started, success and failure args for one
			// request share the same Start value.
			DateTime startDateTime = DateTime.Now;
			try
			{
				this.OnDownloadStarted(new FileDownloadEventArgs(startDateTime,key,customData));

				// Only an "ftp" scheme takes the credential-aware path, and only that path uses nm
				// and pd; http, https, file and any other scheme go to the generic downloader as
				// AbsoluteUri.
				if (sourceUri.Scheme == Uri.UriSchemeFtp)
				{
					this._ftpFileownloader = this.CreateFilesDownloaderFromFTP(
						sourceUri
						, EsClientConfigUtils.ReadEsClientConfig().ProxyAddress
						, targetPath
						, localConsultPath
						, null
						, nm
						, pd);

					result = this._ftpFileownloader.Start();
				}
				else
				{
					// The proxy address is read from configuration on every request, and the md5
					// argument is always passed as null.
					this._fileDownloader = this.CreateFilesDownloader(sourceUri.AbsoluteUri, EsClientConfigUtils.ReadEsClientConfig().ProxyAddress, targetPath, localConsultPath, null);
					result = this._fileDownloader.Start();
				}
				// DebugLog is conditional, so this JSON serialization runs only in DEBUG builds.
				DebugLog("下载结果" + SerializationUtils.JsonSerialization(result));
				// If Start returned null, this throws, and the request is reported through
				// DownloadFailed.
				var downloadFilePath = result.TargetPath;

				var endDateTime = DateTime.Now;
				this.OnDownloadSuccessed(new FileDownloadEventArgs(result, downloadFilePath, startDateTime, endDateTime, key,customData));
			}
			catch (Exception ex)
			{
				// Any exception thrown after the start time is taken, including one from a
				// DownloadStarted handler or the config read, is caught here. It becomes a
				// DownloadFailed event with HasError set rather than propagating.
				var endDateTime = DateTime.Now;
				this.OnDownloadFailed(new FileDownloadEventArgs(ex, startDateTime, endDateTime, key, customData));
			}
		}
		#endregion
		#region Public Events

		/// <summary>下载开始时发生。</summary>
		public event EventHandler<FileDownloadEventArgs> DownloadStarted;

		/// <summary>下载成功完成时发生。</summary>
		public event EventHandler<FileDownloadEventArgs> DownloadSuccessed;

		/// <summary>下载失败时发生。</summary>
		public event EventHandler<FileDownloadEventArgs> DownloadFailed;

		/// <summary>引发EsClient.Appilication.DataDownloadService.DownloadStarted事件。</summary>
		protected virtual void OnDownloadStarted(FileDownloadEventArgs e)
		{
			// The delegate is copied to a local first, so a handler unsubscribing on another
			// thread between the null check and the call cannot cause a NullReferenceException.
			var handler = this.DownloadStarted;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>引发EsClient.Appilication.DataDownloadService.DownloadSuccessed事件。</summary>
		protected virtual void OnDownloadSuccessed(FileDownloadEventArgs e)
		{
			var handler = this.DownloadSuccessed;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>引发EsClient.Appilication.DataDownloadService.DownloadFailed事件。</summary>
		protected virtual void OnDownloadFailed(FileDownloadEventArgs e)
		{
			var handler = this.DownloadFailed;
			if (handler != null)
				handler(this, e);
		}
		#endregion

		#region Protected Methods

		/// <summary>创建一个文件下载器。</summary>
		/// <param name="sourceUrl">包含文件断点续传下载地址的统一资源标识符 (URI)。不支持文件夹下载。</param>
		/// <param name="targetPath">文件本地的下载路径。</param>
		/// <param name="localConsultPath">本地查询的路径。文件下载器会根据配置的本地查询策略搜索此目录下的文件，若目录下存在相同的目标文件，则复制目录下的文件至下载目录。</param>
		protected virtual FileDownloader CreateFilesDownloader(string sourceUrl, string proxyAddress, string targetPath, string localConsultPath, string md5)
		{
			return new FileDownloader(sourceUrl, proxyAddress, targetPath, localConsultPath, md5);

		}

		/// <summary>从ftp创建一个文件下载器。</summary>
		/// <param name="sourceUrl">包含文件断点续传下载地址的统一资源标识符 (URI)。不支持文件夹下载。</param>
		/// <param name="targetPath">文件本地的下载路径。</param>
		/// <param name="localConsultPath">本地查询的路径。文件下载器会根据配置的本地查询策略搜索此目录下的文件，若目录下存在相同的目标文件，则复制目录下的文件至下载目录。</param>
		protected virtual FTPFileDownloader CreateFilesDownloaderFromFTP(Uri sourceUrl, string proxyAddress, string targetPath, string localConsultPath, string md5, string nm, string pd)
		{
			return new FTPFileDownloader(sourceUrl, proxyAddress, targetPath, localConsultPath, md5, nm, pd);
		}
		#endregion

		#region Private Methods

		private static void ExceptionLog(string content, Exception ex)
		{
			FileLog.LogException(LogFileName, content, ex);
		}

		/// <summary>
		/// Calls to this method, and the evaluation of their arguments, are compiled out unless the
		/// DEBUG symbol is defined.
		/// </summary>
		[Conditional("DEBUG")]
		private static void DebugLog(string content)
		{
			FileLog.LogOperation(LogFileName, content);
		}
		#endregion
	}
}
