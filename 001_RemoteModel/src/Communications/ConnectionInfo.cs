/*
 * Holds the settings for one connection: its type, the device connection, a serial port name, and
 * an IP address with a TCP port.
 */
using System;
using System.Net;

namespace RemoteModel.Communications
{
    public class ConnectionInfo
    {
        public ConnectionType Type { get; set; }
        public DeviceConnection DeviceConnection { get; set; }
        public string COMPortName { get; set; }
        public IPAddress IPAddress { get; set; }
        public int TCPPort { get; set; }
    }
}
