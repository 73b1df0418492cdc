using System;

namespace RemoteModel.Communications
{
    /// <summary>
    /// Event data telling whether a listen session started. The flag stays writable, so a handler
    /// can change what later handlers see.
    /// </summary>
    public class ListenSessionEventArgs : EventArgs
    {
        private bool _startListen;

        /// <summary>
        /// Flag indicating if the listen session started
        /// </summary>
        public bool StartListen
        {
            get { return _startListen; }
            set { _startListen = value; }
        }

        /// <summary>
        /// Initializes a new instance of EventArgs class
        /// </summary>
        /// <param name="startListen">Flag indicating listen session status</param>
        public ListenSessionEventArgs(bool startListen)
        {
            _startListen = startListen;
        }
    }

}
