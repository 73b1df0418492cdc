namespace RemoteModel.Exceptions
{
    /// <summary>
    /// Configuration session exceptions. Configuration session can be open, close or applied.
    /// </summary>
    public class ConfigurationSessionRemoteModelException : RemoteModelException
    {
        /// <summary>
        /// The message-only constructor never sets Operation, so it reports Open, the zero value.
        /// Putting another member first would change what those exceptions report.
        /// </summary>
        public enum OperationType
        {
            Open,
            Close,
            Apply
        }


        /// <summary>
        /// Get the operation type on which the session error occurred.
        /// </summary>
        public OperationType Operation { get; private set; }


        /// <summary>
        /// Default Configuration Session constructor.
        /// </summary>
        public ConfigurationSessionRemoteModelException(OperationType operation)
            : base("Some error during the configuration session.")
        {
            Operation = operation;
        }


        /// <summary>
        /// Configuration session exception exception constructor with a custom message.
        /// </summary>
        /// <param name="message"></param>
        public ConfigurationSessionRemoteModelException(string message, OperationType operation)
            : base(message)
        {
            // Operation is set only here and in the other constructor above. The private setter
            // keeps it fixed afterwards.
            Operation = operation;
        }

        /// <summary>
        /// Configuration session exception exception constructor with a custom message.
        /// </summary>
        /// <param name="message"></param>
        public ConfigurationSessionRemoteModelException(string message)
            : base(message)
        {
          
        }
    }
}
