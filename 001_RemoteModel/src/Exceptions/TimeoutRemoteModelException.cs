using System;

namespace RemoteModel.Exceptions
{
    /// <summary>
    /// Timeout exceptions. These exceptions came from the Remote Model. We are not using the same timeout object that the OS offers us.
    /// </summary>
    public class TimeoutRemoteModelException : RemoteModelException {
        /// <summary>
        /// Default Timeout exception constructor.
        /// </summary>
        public TimeoutRemoteModelException()
            : base("Timeout expired in a Remote Model Operation.") {
        }

        /// <summary>
        /// Timeout exception exception constructor with a custom message.
        /// </summary>
        /// <param name="message"></param>
        public TimeoutRemoteModelException(string message) : base(message) {
        }
    }
}
