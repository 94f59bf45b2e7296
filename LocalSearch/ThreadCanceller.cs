using System;
using System.Windows.Forms;
using LocalSearch.Computer;
using log4net;

namespace LocalSearch
{    
	//managed state for asynchronous plugin initialization
    internal class ThreadCanceller
    {
		/// <summary>
		/// Single shared instance, so a cancel from any caller is seen by all background work.
		/// </summary>
		private static ThreadCanceller instance = new ThreadCanceller();

		public static ThreadCanceller Instance
		{
			get { return ThreadCanceller.instance; }
		}

		private ThreadCanceller()
        {

		}

		private object _cancelLocker = new object();
		private bool _cancelRequest = false;

		public void ThrowIfCancellationRequested()
		{
			// Lets long-running work stop at safe points by throwing OperationCanceledException.
			if (IsCancellationRequested) throw new OperationCanceledException();
		}

		public void Cancel()
		{
			lock(this._cancelLocker)
			{
				this._cancelRequest = true;
			}
		}

		/// <summary>
		/// Clears a cancel, so that a plugin started again after Dispose can work.
		/// </summary>
		public void Reset()
		{
			lock (this._cancelLocker)
			{
				this._cancelRequest = false;
			}
		}

		public bool IsCancellationRequested
		{
			get
			{
				lock (this._cancelLocker)
				{
					return this._cancelRequest;
				}
			}
		}
    }
}
