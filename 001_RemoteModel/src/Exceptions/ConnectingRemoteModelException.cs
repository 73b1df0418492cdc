using System;

namespace RemoteModel.Exceptions {
    /// <summary>
    /// Exception raised when trying to start the Communication. This exception enclose native exceptions, reporting the correct exception type to controlers.
    /// </summary>
    public class ConnectingRemoteModelException : CommunicationRemoteModelException {
        public enum ErrorType {
            SessionException,
            USBIOException,
            OtherPhysicalException
        }


        /// <summary>
        /// Gets the error type that caused this exception.
        /// </summary>
        public ErrorType Type { get; private set; }


        /// <summary>
        /// Connection exception default constructor.
        /// </summary>
        /// <param name="errorType"></param>
        /// <param name="message"></param>
        public ConnectingRemoteModelException(ErrorType errorType = ErrorType.OtherPhysicalException, string message = "The communication between the PC and the device can not be established.")
            : base(message) {
            // Type is fixed at construction. Since this derives from
            // CommunicationRemoteModelException, handlers for that type also receive connection
            // failures.
            Type = errorType;
        }


        /// <summary>
        /// Connection exception constructor with a custom message.
        /// </summary>
        /// <param name="message"></param>
        public ConnectingRemoteModelException(string message) : base(message) {
            // A message-only call reports OtherPhysicalException, matching the default of the
            // other constructor.
            Type = ErrorType.OtherPhysicalException;
        }
    }
}
