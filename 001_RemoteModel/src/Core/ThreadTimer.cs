/*
 * Wraps System.Timers.Timer behind ITimer. Elapsed becomes Tick with the wrapper as sender, and it
 * is raised on a thread-pool thread, not on a UI dispatcher.
 */
using System;
using System.Timers;

namespace RemoteModel.Core
{
    public class ThreadTimer : ITimer
    {
        #region Private Members

        private Timer _timer;

        #endregion Private Members

        #region Constructors

        public ThreadTimer(int interval = 0)
        {
            _timer = new Timer();
            // An interval of 0 or less is not passed on, so the library default of 100 ms stays in
            // effect.
            if (interval > 0)
            {
                _timer.Interval = interval;
            }
            _timer.Elapsed += TickHandler;
        }

        /// <summary>
        /// The ElapsedEventArgs from the library is forwarded as plain EventArgs.
        /// </summary>
        private void TickHandler(object sender, EventArgs e)
        {
            if (Tick != null)
            {
                Tick(this, e);
            }
        }

        #endregion Constructors

        #region ITimer Members

        public int Interval
        {
            get
            {
                // The library keeps the interval as a double, so this cast drops any fraction.
                return ((int)_timer.Interval);
            }
            set
            {
                // System.Timers.Timer throws ArgumentException for values of 0 or less.
                _timer.Interval = value;
            }

        }

        public bool IsEnabled
        {
            get
            {
                return _timer.Enabled;
            }
            set
            {
                _timer.Enabled = value;
            }
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Start(int interval)
        {
            Interval = interval;
            Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Stop followed by Start begins a new full interval from now.
        /// </summary>
        public void Reset()
        {
            _timer.Stop();
            _timer.Start();
        }

        public event EventHandler Tick;

        #endregion ITimer Members
    }
}
