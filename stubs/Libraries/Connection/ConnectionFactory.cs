// Stand-in for the outside Connection library: the factory the program creates. TCP goes through
// sockets; serial, USB (a virtual COM port) and Bluetooth (the serial port its link shows as, named
// by path) go through System.IO.Ports.SerialPort, or on Unix a raw tty file for a pty it cannot open.
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Connection
{
    public class ConnectionFactory : IConnectionFactory
    {
        public IConnection CreateSerial(string comPort) { return new SerialConnection(comPort, false); }
        public IConnection CreateUSB(string comPort) { return new SerialConnection(comPort, true); }
        public IConnection CreateEthernet(IPAddress ipAddress, int tcpPort) { return new TcpConnection(ipAddress, tcpPort); }
        public IConnection CreateBluetooth(string deviceName) { return new SerialConnection(deviceName, false); }
    }

    internal class TcpConnection : IConnection
    {
        private readonly IPEndPoint _endPoint;
        private Socket _socket;

        public TcpConnection(IPAddress ipAddress, int tcpPort)
        {
            _endPoint = new IPEndPoint(ipAddress, tcpPort);
        }

        public void Open()
        {
            Socket socket = new Socket(_endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(_endPoint);
            }
            catch (SocketException)
            {
                socket.Close();
                throw;
            }
            _socket = socket;
        }

        public void Close()
        {
            Socket socket = _socket;
            _socket = null;
            if (socket != null)
                socket.Close();
        }

        public byte[] ReadData()
        {
            Socket socket = _socket;
            if (socket == null)
                throw new InvalidOperationException("The connection is closed.");
            int available = socket.Available;
            // Readable with nothing to read means the other end has closed.
            if (available == 0 && socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                throw new InvalidOperationException("The connection was closed by the remote end.");
            byte[] data = new byte[available];
            int read = available > 0 ? socket.Receive(data) : 0;
            if (read < available)
                Array.Resize(ref data, read);
            return data;
        }

        public void WriteData(byte[] data)
        {
            Socket socket = _socket;
            if (socket == null)
                throw new InvalidOperationException("The connection is closed.");
            socket.Send(data);
        }
    }

    /// <summary>
    /// A serial port. Mono's SerialPort cannot open a pseudo-terminal on newer Linux kernels (its
    /// DTR ioctl fails with ENOTTY), so on Unix a port that SerialPort cannot open but that exists
    /// (such as a pty made by socat) is opened as a raw tty file, with a reader thread collecting
    /// the bytes so that ReadData never blocks; the end of that reader is the end of the link.
    /// </summary>
    internal class SerialConnection : IConnection
    {
        private readonly SerialPort _port;
        private readonly bool _isUSB;
        private FileStream _tty;
        private MemoryStream _received;
        private volatile bool _lost;

        public SerialConnection(string portName, bool isUSB)
        {
            _port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
            _isUSB = isUSB;
        }

        public void Open()
        {
            try
            {
                _port.Open();
            }
            catch (IOException) when (Environment.OSVersion.Platform == PlatformID.Unix && File.Exists(_port.PortName))
            {
                OpenTty();
            }
            catch (IOException ex) when (_isUSB)
            {
                throw new USBIOException(ex.Message, ex);
            }
        }

        private void OpenTty()
        {
            FileStream tty = new FileStream(_port.PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            MemoryStream received = new MemoryStream();
            Thread reader = new Thread(() =>
            {
                byte[] buffer = new byte[4096];
                int read;
                try
                {
                    while ((read = tty.Read(buffer, 0, buffer.Length)) > 0)
                        lock (received)
                            received.Write(buffer, 0, read);
                }
                catch (Exception)
                {
                    // closed
                }
                _lost = true;
            }) { IsBackground = true };
            _tty = tty;
            _received = received;
            reader.Start();
        }

        public void Close()
        {
            if (_port.IsOpen)
                _port.Close();
            try
            {
                if (_tty != null)
                    _tty.Dispose();
            }
            catch (IOException)
            {
                // the link was lost; the handle is released all the same
            }
            _tty = null;
        }

        /// <summary>
        /// SerialPort throws InvalidOperationException itself when the port is closed; a tty throws it
        /// once its reader has ended and every byte it read has been taken.
        /// </summary>
        public byte[] ReadData()
        {
            if (_tty != null)
            {
                lock (_received)
                {
                    byte[] bytes = _received.ToArray();
                    if (bytes.Length == 0 && _lost)
                        throw new InvalidOperationException("The connection was lost.");
                    _received.SetLength(0);
                    return bytes;
                }
            }
            byte[] data = new byte[_port.BytesToRead];
            int read = data.Length > 0 ? _port.Read(data, 0, data.Length) : 0;
            if (read < data.Length)
                Array.Resize(ref data, read);
            return data;
        }

        public void WriteData(byte[] data)
        {
            if (_tty != null)
            {
                _tty.Write(data, 0, data.Length);
                _tty.Flush();
            }
            else
                _port.Write(data, 0, data.Length);
        }
    }
}
