namespace RemoteModel.Exceptions
{
    /// <summary>
    /// Processing Response exceptions. These exceptions came from the functional library. They are not the transport exceptions, which are define in ConnectionLibrary.
    /// This exception is raised when processing a response is not possible.
    /// </summary>
    public class ResponseProcessingRemoteModelException : RemoteModelException
    {
        /// <summary>
        /// Default Processing Response exception constructor.
        /// </summary>
        public ResponseProcessingRemoteModelException()
            : base("Error processing a message response. Invalid or unexpected message received.")
        {
        }


        /// <summary>
        /// Processing Response exception exception constructor with a custom message.
        /// </summary>
        /// <param name="message"></param>
        public ResponseProcessingRemoteModelException(string message)
            : base(message)
        {
        }
    }
}
