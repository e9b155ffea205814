/*
 * Downloads the files of a manifest one at a time. Each entry's relative path becomes a source
 * URL, a target file that must stay inside the target folder and an optional consult file, and
 * these go with the entry's MD5 to a FileDownloader. Start binds the caller's AsyncTaskContext for
 * one run, checks it for cancellation before each file and raises FilesDownloadProgressChanged
 * before each download.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
namespace Zentelix.Mars.AutoUpdate
{
	public class FilesDownloader
	{
		/// <summary>
		/// Non-null only while Start runs, which is how a second overlapping Start is refused.
		/// </summary>
		private AsyncTaskContext _asyncTaskContext;

		private EventHandler<FilesDownloadEventArgs> _filesDownloadProgressChanged;

		private FileManifest _fileManifest;

		private string _sourceUrl;

		private string _proxyAddress;

		private string _targetPath;

		private string _localConsultPath;

		private int _downloadedCount;

		public event EventHandler<FilesDownloadEventArgs> FilesDownloadProgressChanged
		{
			add
			{
				this._filesDownloadProgressChanged = (EventHandler<FilesDownloadEventArgs>)Delegate.Combine(this._filesDownloadProgressChanged, value);
			}
			remove
			{
				this._filesDownloadProgressChanged = (EventHandler<FilesDownloadEventArgs>)Delegate.Remove(this._filesDownloadProgressChanged, value);
			}
		}

		protected virtual void OnFilesDownloadProgressChanged(FilesDownloadEventArgs e)
		{
			EventHandler<FilesDownloadEventArgs> filesDownloadProgressChanged = this._filesDownloadProgressChanged;
			if (filesDownloadProgressChanged != null)
			{
				filesDownloadProgressChanged(this, e);
			}
		}

		public FileManifest FileManifest
		{
			get
			{
				return this._fileManifest;
			}
			private set
			{
				this._fileManifest = value;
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

		public string ProxyAddress
		{
			get
			{
				return this._proxyAddress;
			}
			private set
			{
				this._proxyAddress = value;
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

		public int DownloadedCount
		{
			get
			{
				return this._downloadedCount;
			}
			private set
			{
				this._downloadedCount = value;
			}
		}

		/// <summary>
		/// Only sourceUrl and targetPath are required; localConsultPath may be empty but otherwise
		/// must be a path, and proxyAddress is not checked.
		/// </summary>
		public FilesDownloader(FileManifest fileManifest, string sourceUrl, string proxyAddress, string targetPath, string localConsultPath)
		{
			if (fileManifest == null)
			{
				throw new ArgumentNullException("fileManifest");
			}
			if (string.IsNullOrEmpty(sourceUrl))
			{
				throw new ArgumentNullException("sourceUrl");
			}
			if (!AutoUpdateUtils.IsUrl(sourceUrl))
			{
				throw new ArgumentException("Is Not Url", "sourceUrl");
			}
			if (string.IsNullOrEmpty(targetPath))
			{
				throw new ArgumentNullException("targetPath");
			}
			if (!AutoUpdateUtils.IsPath(targetPath))
			{
				throw new ArgumentException("Is Not Path", "targetPath");
			}
			if (!string.IsNullOrEmpty(localConsultPath) && !AutoUpdateUtils.IsPath(localConsultPath))
			{
				throw new ArgumentException("Is Not Path", "localConsultPath");
			}
			this.FileManifest = fileManifest;
			this.SourceUrl = sourceUrl;
			this.ProxyAddress = proxyAddress;
			this.TargetPath = targetPath;
			this.LocalConsultPath = localConsultPath;
		}

		public Collection<FileDownloadResult> Start(AsyncTaskContext asyncTaskContext)
		{
			Collection<FileDownloadResult> collection = new Collection<FileDownloadResult>();
			if (asyncTaskContext == null)
			{
				throw new ArgumentNullException("asyncTaskContext");
			}
			if (this._asyncTaskContext != null)
			{
				throw new UpdateException("Duplicate Start");
			}
			this._asyncTaskContext = asyncTaskContext;
			// Makes IsBusy true for other holders of the context until the finally block runs.
			this._asyncTaskContext.SetStartStatus();
			FilesDownloadEventArgs e;
			try
			{
				foreach (FileEntry current in this.FileManifest.Files)
				{
					// Throws between files once Cancel was called; a file that is already
					// downloading is not interrupted by this check.
					this._asyncTaskContext.CheckCancellationPending();
					string sourceUrl = this.GetSourceUrl(current.Path);
					string targetPath = this.GetTargetPath(current.Path);
					string localConslutPath = this.GetLocalConslutPath(current.Path);
					FileDownloader fileDownloader = this.CreateFileDownloader(sourceUrl, this.ProxyAddress, targetPath, localConslutPath, current.MD5);
					// Counts are taken before the download: with 3 files, the event before the
					// second file passes total 3, done 1, remaining 2 and that file's name.
					e = new FilesDownloadEventArgs(this.FileManifest.Files.Count, this.DownloadedCount, this.FileManifest.Files.Count - this.DownloadedCount, new FileInfo(targetPath).Name);
					this.OnFilesDownloadProgressChanged(e);
					// An exception from any file download leaves the loop, so the results gathered
					// so far are not returned.
					collection.Add(fileDownloader.Start());
					this.DownloadedCount++;
				}
			}
			finally
			{
				// Runs on failure or cancellation too, so the busy count drops and this downloader
				// can be started again.
				this._asyncTaskContext.SetStopStatus();
				this._asyncTaskContext = null;
			}
			return collection;
		}

		protected virtual string GetSourceUrl(string fileName)
		{
			// Joins with a slash and no escaping: base plus bin/a.dll gives base/bin/a.dll.
			return string.Format("{0}/{1}", this.SourceUrl, fileName);
		}

		protected virtual string GetTargetPath(string fileName)
		{
			return FilesDownloader.CombineWithinFolder(this.TargetPath, fileName);
		}

		protected virtual string GetLocalConslutPath(string fileName)
		{
			// With no consult folder configured, the null or empty value passes through, so the
			// file downloader gets no consult path.
			if (string.IsNullOrEmpty(this.LocalConsultPath))
			{
				return this.LocalConsultPath;
			}
			return FilesDownloader.CombineWithinFolder(this.LocalConsultPath, fileName);
		}

		/// <summary>
		/// Combines a manifest path with a folder and throws UpdateException if the full result
		/// leaves that folder. This rejects entries such as ..\a.dll, and also rooted paths, which
		/// Path.Combine returns as is.
		/// </summary>
		private static string CombineWithinFolder(string folder, string fileName)
		{
			string combined = Path.Combine(folder, fileName);
			string folderFull = Path.GetFullPath(folder);
			if (!folderFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				folderFull += Path.DirectorySeparatorChar;
			}
			string combinedFull = Path.GetFullPath(combined);
			// The separator added above keeps C:\t2 from matching C:\t. For folder C:\t, sub\a.dll
			// resolves to C:\t\sub\a.dll and passes, while ..\a.dll resolves to C:\a.dll and
			// throws.
			if (!combinedFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase))
			{
				throw new UpdateException(string.Format("File Path Is Outside Folder {0}", fileName));
			}
			return combined;
		}

		protected virtual FileDownloader CreateFileDownloader(string sourceUrl, string proxyAddress, string targetPath, string localConsultPath, string md5)
		{
			return new FileDownloader(sourceUrl, proxyAddress, targetPath, localConsultPath, md5);
		}
	}
}
