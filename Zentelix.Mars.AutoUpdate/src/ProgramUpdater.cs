/*
 * Runs update checks on a thread-pool Timer. Each tick creates a ProgramDownloader and runs it
 * under a shared AsyncTaskContext; when a newer version was downloaded, the tick raises
 * UpdateCompleted and starts Setup.exe from the download folder. Update schedules one check now,
 * while UpdateAsync schedules one in two minutes and turns on hourly rescheduling. Cancel signals
 * the context and waits for the running check to end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
namespace Zentelix.Mars.AutoUpdate
{
	public class ProgramUpdater
	{
		private const int CancelWaitTimes = 1000;

		private const int CancelWaitSleepTime = 100;

		private readonly string _proxyAddress;

		private readonly string _sourceUrl;

		private bool _autoCheckUpdate;

		/// <summary>
		/// Created lazily by Update or UpdateAsync and dropped by Cancel; a tick that finds no
		/// context does nothing.
		/// </summary>
		private AsyncTaskContext _context;

		private ProgramDownloader _downloader;

		private Timer _timer;

		private bool _isRunning;

		private EventHandler<UpdateEventArgs> _updateCompleted;

		public bool IsRunning
		{
			get
			{
				return this._isRunning;
			}
		}

		public event EventHandler<UpdateEventArgs> UpdateCompleted
		{
			add
			{
				this._updateCompleted = (EventHandler<UpdateEventArgs>)Delegate.Combine(this._updateCompleted, value);
			}
			remove
			{
				this._updateCompleted = (EventHandler<UpdateEventArgs>)Delegate.Remove(this._updateCompleted, value);
			}
		}

		protected virtual void OnUpdateCompleted(UpdateEventArgs e)
		{
			EventHandler<UpdateEventArgs> updateCompleted = this._updateCompleted;
			if (updateCompleted != null)
			{
				updateCompleted(this, e);
			}
		}

		public ProgramUpdater(string sourceUrl) : this(sourceUrl, null)
		{
		}

		public ProgramUpdater(string sourceUrl, string proxyAddress)
		{
			if (string.IsNullOrEmpty(sourceUrl))
			{
				throw new ArgumentNullException("sourceUrl");
			}
			if (!AutoUpdateUtils.IsUrl(sourceUrl))
			{
				throw new ArgumentException("Is Not Url", "sourceUrl");
			}
			this._sourceUrl = sourceUrl;
			this._proxyAddress = proxyAddress;
		}

		public void Update()
		{
			// Checked again under the lock so that two racing callers end up sharing one context.
			if (this._context == null)
			{
				object obj;
				Monitor.Enter(obj = this);
				try
				{
					if (this._context == null)
					{
						this._context = new AsyncTaskContext();
					}
				}
				finally
				{
					Monitor.Exit(obj);
				}
			}
			if (this._timer == null)
			{
				// Due time zero runs DoUpdate at once on a pool thread; the timer does not repeat,
				// so further runs come only from Change.
				this._timer = new Timer(new TimerCallback(this.DoUpdate), null, new TimeSpan(0, 0, 0, 0), new TimeSpan(-1L));
			}
			else
			{
				this._timer.Change(new TimeSpan(0, 0, 0, 0), new TimeSpan(-1L));
			}
		}

		public void UpdateAsync()
		{
			if (this._context == null)
			{
				object obj;
				Monitor.Enter(obj = this);
				try
				{
					if (this._context == null)
					{
						this._context = new AsyncTaskContext();
					}
				}
				finally
				{
					Monitor.Exit(obj);
				}
			}
			// Never cleared, so once this is set every later run, including runs started by
			// Update, reschedules itself an hour after finishing.
			this._autoCheckUpdate = true;
			if (this._timer == null)
			{
				this._timer = new Timer(new TimerCallback(this.DoUpdate), null, new TimeSpan(0, 0, 2, 0), new TimeSpan(-1L));
			}
			else
			{
				this._timer.Change(new TimeSpan(0, 0, 2, 0), new TimeSpan(-1L));
			}
		}

		public void Cancel()
		{
			if (this._context == null)
			{
				return;
			}
			this._context.Cancel();
			// Polls every 100 ms while the check is busy, up to 1000 times; if it is still busy,
			// num ends at 1001 and the message reports 100100 ms.
			int num = 1;
			while (this._context.IsBusy && num <= 1000)
			{
				Thread.Sleep(100);
				num++;
			}
			// Dropped even on timeout, so the next Update starts with a fresh, uncancelled
			// context.
			this._context = null;
			if (num > 1000)
			{
				string message = string.Format("Cancel Update Time Out :Waited {0} ms", num * 100);
				throw new TimeoutException(message);
			}
		}

		private void DoUpdate(object state)
		{
			AsyncTaskContext context = this._context;
			// Skips the tick when there is no context, when it was cancelled, or when an earlier
			// run is still counted on it.
			if (context == null || context.IsBusy || context.CancellationPending)
			{
				return;
			}
			DateTime now = DateTime.Now;
			try
			{
				this._isRunning = true;
				context.SetStartStatus();
				this._downloader = this.CreateProgramDownloader(this._sourceUrl, this._proxyAddress);
				DownloadResult downloadResult = this._downloader.Start(context);
				// No event is raised when no newer version was downloaded. If Setup throws after
				// the success event, the catch raises a second event carrying the error.
				if (downloadResult.HasLastVersionAndDownloaded)
				{
					string text = Path.Combine(downloadResult.TargetPath, "Setup.exe");
					DateTime now2 = DateTime.Now;
					this.OnUpdateCompleted(new UpdateEventArgs(downloadResult, text, now, now2));
					this.Setup(text, downloadResult.RunningPath, downloadResult.TargetPath);
				}
			}
			catch (Exception error)
			{
				this._isRunning = false;
				DateTime now3 = DateTime.Now;
				this.OnUpdateCompleted(new UpdateEventArgs(error, now, now3));
			}
			finally
			{
				this._isRunning = false;
				if (this._autoCheckUpdate)
				{
					this._timer.Change(new TimeSpan(0, 1, 0, 0), new TimeSpan(-1L));
				}
				context.SetStopStatus();
			}
		}

		protected virtual void Setup(string exeFileName, string runningPath, string downloadedPath)
		{
			if (File.Exists(exeFileName))
			{
				// Passes the running folder and the downloaded folder to Setup.exe as two quoted
				// arguments.
				string args = string.Format("{0} {1}", ProgramUpdater.QuoteArg(runningPath), ProgramUpdater.QuoteArg(downloadedPath));
				Process process = ProgramUpdater.CallSetup(exeFileName, args);
				process.Start();
				return;
			}
			string message = string.Format("Not Find Setup Executable File {0}", exeFileName);
			throw new UpdateException(message);
		}

		protected virtual ProgramDownloader CreateProgramDownloader(string sourceUrl, string proxyAddress)
		{
			return new ProgramDownloader(sourceUrl, proxyAddress);
		}

		private static string QuoteArg(string value)
		{
			if (value == null)
			{
				return value;
			}
			// A trailing backslash is doubled so that it does not escape the closing quote:
			// C:\app\ becomes "C:\app\\".
			return "\"" + (value.EndsWith("\\") ? value + "\\" : value) + "\"";
		}

		/// <summary>
		/// Builds, but does not start, a hidden process with the runas verb, which asks Windows to
		/// run Setup.exe elevated.
		/// </summary>
		private static Process CallSetup(string exeFileName, string args)
		{
			return new Process
			{
				StartInfo = 
				{
					Arguments = args,
					FileName = exeFileName,
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					Verb = "runas"
				}
			};
		}
	}
}
