namespace RemoteModel.Exceptions {
    /// <summary>
    /// Communication exceptions. These exceptions came from the functional library. They are not the transport exceptions, which are define in Configuration library.
    /// </summary>
    public class CommunicationRemoteModelException : RemoteModelException {
        /// <summary>
        /// Default Communication exception constructor.
        /// </summary>
        public CommunicationRemoteModelException()
            : base("Some error during the communication with the SenseNET network. Communication Lost or not established.") {
        }


        /// <summary>
        /// Communication exception constructor with a custom message.
        /// </summary>
        /// <param name="message"></param>
        public CommunicationRemoteModelException(string message)
            : base(message) {
        }
    }
}
