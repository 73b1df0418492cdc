// Stand-in for the outside Connection library: the factory the program creates. TCP goes through
// sockets; serial, USB (a virtual COM port) and Bluetooth (the serial port its link shows as, named
// by path) go through System.IO.Ports.SerialPort.
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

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

    internal class SerialConnection : IConnection
    {
        private readonly SerialPort _port;
        private readonly bool _isUSB;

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
            catch (IOException ex) when (_isUSB)
            {
                throw new USBIOException(ex.Message, ex);
            }
        }

        public void Close()
        {
            if (_port.IsOpen)
                _port.Close();
        }

        /// <summary>
        /// SerialPort throws InvalidOperationException itself when the port is closed.
        /// </summary>
        public byte[] ReadData()
        {
            byte[] data = new byte[_port.BytesToRead];
            int read = data.Length > 0 ? _port.Read(data, 0, data.Length) : 0;
            if (read < data.Length)
                Array.Resize(ref data, read);
            return data;
        }

        public void WriteData(byte[] data)
        {
            _port.Write(data, 0, data.Length);
        }
    }
}
