/*
 * Progress report carrying a percentage and a message, both stored as passed with no range check
 * on Percent.
 */
using System;
namespace Zentelix.Mars.AutoUpdate
{
	public class ProgramDownloadEventArgs : EventArgs
	{
		private int _percent;

		private string _message;

		public int Percent
		{
			get
			{
				return this._percent;
			}
			private set
			{
				this._percent = value;
			}
		}

		public string Message
		{
			get
			{
				return this._message;
			}
			private set
			{
				this._message = value;
			}
		}

		public ProgramDownloadEventArgs(int percent, string message)
		{
			this.Percent = percent;
			this.Message = message;
		}
	}
}
