using System;

namespace RemoteSW
{
    /// <summary>
    /// An already translated message for the user.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public MessageEventArgs(string message)
        {
            Message = message;
        }
    }
}
