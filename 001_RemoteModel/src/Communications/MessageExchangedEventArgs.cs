using PCInterfaceProtocol;
using System;

namespace RemoteModel.Communications
{
    /// <summary>
    /// Message received event arguments
    /// </summary>
    public class MessageExchangedEventArgs : EventArgs
    {
        #region Private fields

        private byte[] _message;
        /// <summary>
        /// Null unless built with the NACK constructor or set later; a null value means no NACK
        /// code was given.
        /// </summary>
        private NACKErrorCode? _nack;

        #endregion

        #region Properties
        /// <summary>
        /// Message
        /// </summary>
        public byte[] Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// NACK error code
        /// </summary>
        public NACKErrorCode? Nack
        {
            get { return _nack; }
            set { _nack = value; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of MessageExchangedEventArgs class
        /// </summary>
        /// <param name="message">received message</param>
        public MessageExchangedEventArgs(byte[] message)
        {
            this._message = message;
        }

        /// <summary>
        /// Initializes a new instance of MessageExchangedEventArgs class
        /// </summary>
        /// <param name="lastMessageSent">last message sent</param>
        /// <param name="nack">received NAK</param>
        public MessageExchangedEventArgs(byte[] lastMessageSent,NACKErrorCode nack)
        {
            // Here Message holds the last message sent, not one received.
            this._message = lastMessageSent;
            this._nack = nack;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Compares message and NACK code
        /// </summary>
        /// <param name="obj">object</param>
        /// <returns>bool</returns>
        public override bool Equals(object obj)
        {
            // Message is compared as an array reference, not by content, so equal bytes in two
            // arrays do not match. obj is cast without a type check, so it must be a
            // MessageExchangedEventArgs.
            if (this.Message == ((MessageExchangedEventArgs)obj).Message
                && this.Nack == ((MessageExchangedEventArgs)obj).Nack)
                return true;

            return false;
        }


        /// <summary>
        /// Returns the base hash code
        /// </summary>
        /// <returns>hashcode</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }

}
