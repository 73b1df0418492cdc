// Stand-in for the outside Connection library: the byte links ComManager opens (interfaces, the USB
// open error). Written from its callers in ComManager alone.
using System.IO;
using System.Net;

namespace Connection
{
    /// <summary>
    /// Creates an unopened link of each kind.
    /// </summary>
    public interface IConnectionFactory
    {
        IConnection CreateSerial(string comPort);
        IConnection CreateUSB(string comPort);
        IConnection CreateEthernet(IPAddress ipAddress, int tcpPort);
        IConnection CreateBluetooth(string deviceName);
    }

    /// <summary>
    /// A byte link. ReadData never blocks: it returns what has arrived, an empty array when nothing
    /// has, and throws InvalidOperationException once the link is closed or lost.
    /// </summary>
    public interface IConnection
    {
        void Open();
        void Close();
        byte[] ReadData();
        void WriteData(byte[] data);
    }

    /// <summary>
    /// A USB virtual COM port could not be opened.
    /// </summary>
    public class USBIOException : IOException
    {
        public USBIOException(string message, IOException inner) : base(message, inner) { }
    }
}
