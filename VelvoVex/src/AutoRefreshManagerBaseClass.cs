/*
 * Runs a background thread that repeatedly calls the overridable DoRefresh hook and then raises
 * Refreshed, sleeping AutoRefreshInterval milliseconds between cycles. Starting sets the enabled
 * flag and spawns the thread. Stopping clears the flag and aborts the thread, and Dispose and the
 * finalizer both stop it the same way. The loop reads the enabled flag and the interval from
 * fields shared with the calling thread, so an interval change takes effect at the next sleep.
 * Subclasses hook in through OnInitialize, which the constructor calls, and DoRefresh.
 */
using System;
using System.Threading;

namespace VelvoVex
{
#region "Generic classes"
	[Serializable()]
	public class AutoRefreshManagerBaseClass : IDisposable
	{
		private bool _AutoRefreshEnabled;
		private Thread _AutoRefreshThread;

		private object _LockObj = new object();

		private int _AutoRefreshInterval = 2500;


		public AutoRefreshManagerBaseClass()
		{
			OnInitialize();
		}
		~AutoRefreshManagerBaseClass()
		{
			try {
				StopAutoRefresh();
			}
			catch {
			}
		}


		protected virtual void OnInitialize()
		{
		}

		#region "Tavole Properties"
		public int AutoRefreshInterval
		{
			get { return _AutoRefreshInterval;  }
			set { _AutoRefreshInterval = value; }
		}

		public bool AutoRefreshEnabled 
		{
			get {
				return _AutoRefreshEnabled;
			}
			set {
				// Acts only on an actual change; turning it on reuses the currently stored
				// interval.
				if (_AutoRefreshEnabled != value) {
					if (value) {
						StartAutoRefresh();
					}
					else {
						StopAutoRefresh();
					}
				}
			}
		}

		#endregion

		#region "StartAutoRefresh(int pAutoRefreshInterval)"
		public bool StartAutoRefresh(int pAutoRefreshInterval)
		{
			bool result = false;
			try {
				if (!_AutoRefreshEnabled) {			
					// The interval is stored before the thread starts, so the loop's first sleep
					// already uses it.
					_AutoRefreshInterval = pAutoRefreshInterval;
					_AutoRefreshEnabled = true;
					_AutoRefreshThread = new Thread(AutoRefresh);
					_AutoRefreshThread.Start();					
				}
			}
			catch {
				result = false;
			}

			return (result);
		}

		/// <summary>
		/// Inizia l'auto refresh usando il timer interno AutoRefreshInterval
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		public bool StartAutoRefresh()
		{
			return (StartAutoRefresh(_AutoRefreshInterval));
		}
		#endregion

		#region "StopAutoRefresh()"
		/// <summary>
		/// Interrompe l'aggiornamento dei tag
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		public bool StopAutoRefresh()
		{
			bool result = false;
			try 
			{
				if (_AutoRefreshEnabled) 
				{						
					_AutoRefreshEnabled = false;					
					_AutoRefreshThread.Abort();
				}
			}
			catch {
				result = false;
			}
			return (result);			
	
		}
		#endregion

		private void AutoRefresh()
		{
			try {
				while (_AutoRefreshEnabled) {
						DoRefresh();
						OnRefreshed();
						// Re-checking after the refresh lets a stop issued during DoRefresh or the
						// event end the loop without waiting out a full interval.
						if (_AutoRefreshEnabled) {
							Thread.Sleep(_AutoRefreshInterval);
						}
				}
			}
			catch (Exception) {
				// Only the thread still held in the field clears the flag, so an old thread
				// failing after a restart cannot switch off the newer loop.
				if (Thread.CurrentThread == _AutoRefreshThread) {
					_AutoRefreshEnabled = false;
				}
			}
		}

		public void Dispose()
		{
			try {
				StopAutoRefresh();
			}
			catch {
			}
		}
		protected virtual void DoRefresh()
		{
		}


		public event EventHandler Refreshed;
		protected void OnRefreshed()
		{
			try {
				// Handler exceptions are swallowed so one failing subscriber does not end the
				// refresh loop.
				if (Refreshed != null) {
					Refreshed(this, EventArgs.Empty);					
				}
			}
			catch {
			}
		}

	}

#endregion
}
