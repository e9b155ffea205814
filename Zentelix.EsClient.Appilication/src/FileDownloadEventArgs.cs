using System;
using Zentelix.Mars.AutoUpdate;

namespace Zentelix.EsClient.Appilication
{
	/// <summary>提供文件下载事件参数。</summary>
	public class FileDownloadEventArgs : EventArgs
	{
		/// <summary>
		/// 初始化EsClient.Appilication.FileDownloadEventArgs类的新实例。
		/// </summary>
		/// <param name="fileDownloadResult">文件下载结果</param>
		/// <param name="downloadFilePath">文件下载路径</param>
		/// <param name="startTime">开始时间</param>
		/// <param name="endTime">结束时间</param>
		/// <param name="customData">与此下载请求关联的自定义传递信息</param>
		/// <param name="key">key</param>
		public FileDownloadEventArgs(FileDownloadResult fileDownloadResult, string downloadFilePath
			,DateTime startTime ,DateTime endTime,string key, object customData)
		{
			// Success arguments leave HasError false and Error null.
			this.Start = startTime;
			this.End = endTime;
			this.FileDownloadResult = fileDownloadResult;
			this.DownloadFilePath = downloadFilePath;
			this.DownloadKey = key;
			// DownloadKey and CustomData are carried unchanged into every event, so subscribers
			// can match the start, success and failure events of one request.
			this.CustomData = customData;
		}
		/// <summary>
		/// 初始化EsClient.Appilication.FileDownloadEventArgs类的新实例。
		/// </summary>
		/// <param name="startTime">开始时间</param>
		/// <param name="customData">与此下载请求关联的自定义传递信息</param>
		/// <param name="key">key</param>
		public FileDownloadEventArgs(DateTime startTime, string key, object customData)
		{
			// Start-event arguments leave End at default(DateTime), HasError false, and Error,
			// FileDownloadResult and DownloadFilePath null.
			this.Start = startTime;
			this.DownloadKey = key;
			this.CustomData = customData;
		}
		/// <summary>
		/// 初始化EsClient.Appilication.FileDownloadEventArgs类的新实例。
		/// </summary>
		/// <param name="error">文件下载错误</param>
		/// <param name="startTime">开始时间</param>
		/// <param name="endTime">结束时间</param>
		/// <param name="customData">与此下载请求关联的自定义传递信息</param>
		/// <param name="key">key</param>
		public FileDownloadEventArgs(Exception error, DateTime startTime, DateTime endTime, string key, object customData)
		{
			// Failure arguments leave FileDownloadResult and DownloadFilePath null, so readers
			// should check HasError before using them.
			this.Start = startTime;
			this.End = endTime;
			this.HasError = true;
			this.Error = error;
			this.DownloadKey = key;
			this.CustomData = customData;
		}

		/// <summary>下载开始时间。</summary>
		public DateTime Start { get; private set; }
		/// <summary>下载结束时间。</summary>
		public DateTime End { get; private set; }
		/// <summary>下载是否出现错误。</summary>
		public bool HasError { get; private set; }
		/// <summary>
		/// 文件下载过程中出现的错误。
		/// </summary>
		public Exception Error { get; private set; }

		/// <summary>
		/// 获取文件下载结果
		/// </summary>
		public FileDownloadResult FileDownloadResult { get; private set; }

		/// <summary>
		/// 获取文件下载路径
		/// </summary>
		public string DownloadFilePath { get; private set; }

		/// <summary>
		/// 获取key
		/// </summary>
		public string DownloadKey { get; private set; }
		/// <summary>
		/// 获取与此下载请求关联的自定义传递信息。
		/// </summary>
		public object CustomData { get; private set; }
	}
}
