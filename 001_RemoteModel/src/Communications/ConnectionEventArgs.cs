/*
 * Carries a connection event's data to its handlers: a message, an error, received bytes, or a
 * display's address, type and version, each null unless set.
 */
using System;

namespace RemoteModel.Communications
{
    public class ConnectionEventArgs : EventArgs
    {
        public string Message { get; set; }
        public Exception Error { get; set; }
        public byte? DisplayAddress { get; set; }
        public byte[] MsgRx { get; set; }
        public byte? DisplayType { get; set; }
        public byte? PCIVersion { get; set; }

        // Constructors
        public ConnectionEventArgs() { }
        public ConnectionEventArgs(string message = null) { Message = message; }
        public ConnectionEventArgs(Exception error = null) { Error = error; }
        /// <summary>
        /// Sets only the three display fields; Message, Error and MsgRx stay null.
        /// </summary>
        public ConnectionEventArgs(byte? displayAddress = null, byte? displayType = null, byte? pciVersion = null)
        {
            DisplayAddress = displayAddress;
            DisplayType = displayType;
            PCIVersion = pciVersion;
        }
    }
}
