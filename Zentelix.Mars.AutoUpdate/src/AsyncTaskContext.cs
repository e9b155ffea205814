/*
 * Tracks shared state between a caller and running tasks. A counter of active tasks drives IsBusy,
 * and a one-way cancel flag is polled by tasks, which throw OperationCanceledException once it is
 * set.
 */
using System;
namespace Zentelix.Mars.AutoUpdate
{
	public sealed class AsyncTaskContext
	{
		private int _count;

		private bool _cancellationPending;

		public bool CancellationPending
		{
			get
			{
				return this._cancellationPending;
			}
			private set
			{
				this._cancellationPending = value;
			}
		}

		public bool IsBusy
		{
			get
			{
				return this._count > 0;
			}
		}

		public void Cancel()
		{
			// Nothing clears the flag, so a cancelled context stays cancelled for good.
			this.CancellationPending = true;
		}

		internal void SetStartStatus()
		{
			this._count++;
		}

		internal void SetStopStatus()
		{
			this._count--;
		}

		internal void CheckCancellationPending()
		{
			if (this.CancellationPending)
			{
				throw new OperationCanceledException();
			}
		}
	}
}
