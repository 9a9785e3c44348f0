/*
 * Runs a repeating callback: setting Enabled to true starts an async loop that waits IntervalMsec
 * and then raises Elapsed, until Enabled is set to false or Dispose is called. Each loop creates
 * its own cancellation source and stores it in a shared field, so that disabling can cancel the
 * pending wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace hTimers
{
    public class Timer : IDisposable
    {
        private bool _Enabled;
        private CancellationTokenSource _CancellationToken;
        private int _IntervalMsec = 1000;

        public Timer()
        {
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                try
                {
                    // Only a change of state acts, so setting true twice does not start a second
                    // loop.
                    if (this._Enabled != value)
                    {
                        this._Enabled = value;
                        if (this._Enabled)
                        {
                            this.RunTimer();
                        }
                        else
                        {
                            if (this._CancellationToken != null)
                            {
                                // Cancelling makes the pending Task.Delay throw, so the loop ends
                                // at once rather than after the interval.
                                this._CancellationToken.Cancel();
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Set the timer interval in milliseconds. Values range from 0 to <see cref="int.MaxValue"/>
        /// </summary>
        public int IntervalMsec
        {
            get { return _IntervalMsec; }
            set
            {
                if (value < 0)
                {
                    // Negative values become 0, because Task.Delay rejects negative delays other
                    // than -1.
                    value = 0;
                }
                else if (value > int.MaxValue)
                {
                    value = int.MaxValue;
                }
                _IntervalMsec = value;
            }
        }

        public void Dispose()
        {
            try
            {
                this.Enabled = false;
            }
            catch
            {
                throw;
            }
        }
        private async Task RunTimer()
        {
            CancellationTokenSource cancellation = new CancellationTokenSource();
            try
            {
                try
                {
                    this._CancellationToken = cancellation;
                    // The interval is read again on each pass, so a change takes effect at the
                    // next wait.
                    while (this._Enabled && !cancellation.IsCancellationRequested)
                    {
                        await Task.Delay(this._IntervalMsec, cancellation.Token);
                        if (this._IntervalMsec == 0)
                        {
                            // A zero delay completes synchronously, so yielding keeps the loop
                            // from running without any break on the caller's thread.
                            await Task.Yield();
                        }
                        if (this._Enabled && !cancellation.IsCancellationRequested)
                        {
                            this.OnElapsed();
                        }
                    }
                }
                catch { }
            }
            finally
            {
                // A quick off-then-on may have stored a newer loop's source here, and this check
                // keeps the older loop from clearing it.
                if (this._CancellationToken == cancellation)
                {
                    this._CancellationToken = null;
                    this._Enabled = false;
                }
            }
        }
        public event EventHandler Elapsed;
        private void OnElapsed()
        {
            if (this.Elapsed != null)
            {
                this.Elapsed(this, EventArgs.Empty);
            }
        }
    }
}
