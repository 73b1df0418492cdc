using System;
namespace RemoteModel.Communications
{
    /// <summary>
    /// Carries either a message or an exception; each constructor fills one field and leaves the
    /// other null, so handlers must check both.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        #region Public fields
        /// <summary>
        /// Message
        /// </summary>
        public string Message;
        /// <summary>
        /// Error 
        /// </summary>
        public Exception Error;

        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of ErrorEventArgs class
        /// </summary>
        /// <param name="message">error message</param>
        public ErrorEventArgs(string message = null)
        {
            this.Message = message;
        }

        /// <summary>
        /// Initializes a new instance of ErrorEventArgs class
        /// </summary>
        /// <param name="error">error</param>
        public ErrorEventArgs(Exception error = null)
        {
            this.Error = error;
        }
        #endregion
    }

}
