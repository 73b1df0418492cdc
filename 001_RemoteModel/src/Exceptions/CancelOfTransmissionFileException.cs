/* CancelOfTransmissionFileException.cs --- 
 * 
 * Description: This file store the definition of the exception for cancellation of transmission of files.
 */

using System;

namespace RemoteModel.Exceptions
{
    /// <summary>
    /// Exception class for cancellation of transmission of a file (to whatever it is). It must be catched in any toher dependency.
    /// </summary>
    public class CancelOfTransmissionFileException : RemoteModelException
    {
        /// <summary>
        /// With no message, the text is the default one that Exception supplies.
        /// </summary>
        public CancelOfTransmissionFileException() 
        { 
            
        }

        /// <summary>
        /// This derives from RemoteModelException, so handlers for the base type also catch a
        /// cancelled transfer.
        /// </summary>
        public CancelOfTransmissionFileException(string message) : base(message) 
        { 

        }
    }
}
