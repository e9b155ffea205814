/*
 * Result of one update run handed to UpdateCompleted: the start and end times, plus either the
 * download result and Setup.exe path or the error that ended the run.
 */
using System;
namespace Zentelix.Mars.AutoUpdate
{
	public class UpdateEventArgs : EventArgs
	{
		private DateTime _start;

		private DateTime _end;

		private bool _hasError;

		private Exception _error;

		private DownloadResult _downloadResult;

		private string _setupExePath;

		public DateTime Start
		{
			get
			{
				return this._start;
			}
			private set
			{
				this._start = value;
			}
		}

		public DateTime End
		{
			get
			{
				return this._end;
			}
			private set
			{
				this._end = value;
			}
		}

		public bool HasError
		{
			get
			{
				return this._hasError;
			}
			private set
			{
				this._hasError = value;
			}
		}

		public Exception Error
		{
			get
			{
				return this._error;
			}
			private set
			{
				this._error = value;
			}
		}

		public DownloadResult DownloadResult
		{
			get
			{
				return this._downloadResult;
			}
			private set
			{
				this._downloadResult = value;
			}
		}

		public string SetupExePath
		{
			get
			{
				return this._setupExePath;
			}
			private set
			{
				this._setupExePath = value;
			}
		}

		/// <summary>
		/// Success form: HasError stays false and Error stays null.
		/// </summary>
		public UpdateEventArgs(DownloadResult downloadResult, string setupExePath, DateTime startTime, DateTime endTime)
		{
			this.Start = startTime;
			this.End = endTime;
			this.DownloadResult = downloadResult;
			this.SetupExePath = setupExePath;
		}

		/// <summary>
		/// Error form: DownloadResult and SetupExePath stay null, so HasError tells a handler which
		/// form it received.
		/// </summary>
		public UpdateEventArgs(Exception error, DateTime startTime, DateTime endTime)
		{
			this.Start = startTime;
			this.End = endTime;
			this.HasError = true;
			this.Error = error;
		}
	}
}
