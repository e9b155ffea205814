/*
 * Holds the outcome of downloading one file: the download kind, source URL, target path, optional
 * local consult path and expected MD5, all fixed at construction because every setter is private.
 * FilesDownloader.Start gathers one of these per manifest entry, in manifest order.
 */
namespace Zentelix.Mars.AutoUpdate
{
	public class FileDownloadResult
	{
		private FileDownloadType _fileDownloadType;

		private string _sourceUrl;

		private string _targetPath;

		private string _localConsultPath;

		private string _mD5;

		public FileDownloadType FileDownloadType
		{
			get
			{
				return this._fileDownloadType;
			}
			private set
			{
				this._fileDownloadType = value;
			}
		}

		public string SourceUrl
		{
			get
			{
				return this._sourceUrl;
			}
			private set
			{
				this._sourceUrl = value;
			}
		}

		public string TargetPath
		{
			get
			{
				return this._targetPath;
			}
			private set
			{
				this._targetPath = value;
			}
		}

		public string LocalConsultPath
		{
			get
			{
				return this._localConsultPath;
			}
			private set
			{
				this._localConsultPath = value;
			}
		}

		public string MD5
		{
			get
			{
				return this._mD5;
			}
			private set
			{
				this._mD5 = value;
			}
		}

		/// <summary>
		/// Values are stored exactly as passed, with no checks, so a null consult path or MD5 shows
		/// up unchanged in the properties.
		/// </summary>
		public FileDownloadResult(FileDownloadType fileDownloadType, string sourceUrl, string targetPath, string localConsultPath, string md5)
		{
			this.FileDownloadType = fileDownloadType;
			this.SourceUrl = sourceUrl;
			this.LocalConsultPath = localConsultPath;
			this.MD5 = md5;
			this.TargetPath = targetPath;
		}
	}
}
