/*
 * Declares a timer that raises Tick, with an Interval and IsEnabled that callers control through
 * Start, Stop and Reset.
 */
namespace RemoteModel.Core
{
    using System;

    /// <summary>
    /// Interface for TimerWrapper.
    /// </summary>
    public interface ITimer
    {
        event EventHandler Tick;
        int Interval { get; set; }
        bool IsEnabled { get; set; }
        void Start();
        void Start(int interval);
        void Stop();
        void Reset();
    }
}
