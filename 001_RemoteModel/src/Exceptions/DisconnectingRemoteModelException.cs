namespace RemoteModel.Exceptions
{
    /// <summary>
    ///  Communication exceptions. These exceptions came from the functional library. They are not the transport exceptions, which are define in ConnectionLibrary.
    /// </summary>
    public class DisconnectingRemoteModelException : RemoteModelException
    {
        /// <summary>
        ///  Default Communication exception constructor.
        /// </summary>
        public DisconnectingRemoteModelException()
            : base("Unable to disconnect. Maybe it is not connected.")
        {
        }


        /// <summary>
        ///  Communication exception exception constructor with a custom message.
        /// </summary>
        /// <param name="message"></param>
        public DisconnectingRemoteModelException(string message)
            : base(message)
        {
        }
    }
}
