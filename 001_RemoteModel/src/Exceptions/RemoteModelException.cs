using System;

namespace RemoteModel.Exceptions
{
    /// <summary>
    /// Remote Model base Exception. New exceptions MUST derivate from this.
    /// </summary>
    public class RemoteModelException : Exception
    {
        /// <summary>
        /// Default Remote Model exception constructor.
        /// </summary>
        public RemoteModelException() 
        { 

        }


        /// <summary>
        /// Remote Model exception constructor with a custom message.
        /// </summary>
        /// <param name="message"></param>
        public RemoteModelException(string message) : base(message) 
        { 

        }
    }
}
