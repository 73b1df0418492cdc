/*
 * Wraps the WPF dispatcher timer behind ITimer, so Tick runs on the thread of the dispatcher that
 * created the timer, with the wrapper itself as sender. Intervals are whole milliseconds.
 */
using System;
using System.Windows.Threading;

namespace RemoteModel.Core
{
    public class DispatcherTimer : ITimer
    {
        #region Private Members

        private System.Windows.Threading.DispatcherTimer _timer;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// An interval of 0 is kept as a zero TimeSpan until Interval or Start(int) sets another
        /// value.
        /// </summary>
        public DispatcherTimer(int interval = 0)
        {
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 0, 0, interval);
            _timer.Tick += TickHandler;
        }

        /// <summary>
        /// The same, with the priority at which the dispatcher raises Tick.
        /// </summary>
        public DispatcherTimer(DispatcherPriority priority, int interval = 0)
        {
            _timer = new System.Windows.Threading.DispatcherTimer(priority);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, interval);
            _timer.Tick += TickHandler;
        }

        /// <summary>
        /// Raised again with this wrapper as sender, so ITimer handlers never see the inner WPF
        /// timer.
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
                // Truncates fractional milliseconds. Only whole values can be set through this
                // wrapper.
                return ((int)(_timer.Interval.TotalMilliseconds));
            }
            set
            {
                _timer.Interval = new TimeSpan(0, 0, 0, 0, value);
            } 
                
        }

        public bool IsEnabled
        {
            get
            {
                return _timer.IsEnabled;
            }
            set
            {
                _timer.IsEnabled = value;
            }
        }

        public void Start()
        {
            _timer.Start();
        }

        /// <summary>
        /// Sets the interval, then starts, as ComManager does for each PCI wait.
        /// </summary>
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
         /// Stop followed by Start begins a new full interval.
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
