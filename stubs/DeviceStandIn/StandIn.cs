// Device stand-in: listens on a loopback TCP port and plays a small bus. Telrovex links carry raw
// SenseNET frames; Multisense links carry them wrapped in a PCI session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PCInterfaceProtocol;
using SenseNET;

namespace DeviceStandIn
{
    /// <summary>
    /// Serves one client at a time until stopped. Usable in-process: new StandIn(kind, code), then
    /// Start(0) returns the free port it listens on.
    /// </summary>
    public class StandIn
    {
        private TcpListener _listener;
        private Thread _thread;
        private volatile Socket _client;
        private Timer _traffic;
        private readonly object _writeLock = new object();

        public Bus Bus { get; private set; }
        public int Port { get; private set; }
        /// <summary>Set while a Multisense client has a session open.</summary>
        public bool SessionOpen { get; private set; }
        /// <summary>While set, heartbeats go unanswered, as from a device that hangs with its link still up.</summary>
        public bool IgnoreHeartbeats { get; set; }
        /// <summary>While set, a session open is answered with an inconclusive-session NACK and no session starts.</summary>
        public bool RefuseSessions { get; set; }

        public StandIn(BusKind kind, int accessCode = 0)
        {
            Bus = new Bus(kind, accessCode);
        }

        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _thread = new Thread(AcceptLoop) { IsBackground = true, Name = "DeviceStandIn" };
            _thread.Start();
            _traffic = new Timer(PlayBus, null, 1000, 1000);
            return Port;
        }

        public void Stop()
        {
            _listener.Stop();
            _traffic.Dispose();
            Socket client = _client;
            if (client != null)
                client.Close();
            _thread.Join(2000);
        }

        /// <summary>
        /// Sends one SenseNET frame to the client unasked, wrapped for a Multisense link.
        /// </summary>
        public void Push(byte[] frame)
        {
            Write(Bus.Kind == BusKind.Multisense ? CreateSNMsgReceived(frame) : frame);
        }

        /// <summary>
        /// While a listen session is open, puts the bus's traffic on the link each second.
        /// </summary>
        private void PlayBus(object state)
        {
            try
            {
                if (Bus.Listening)
                    foreach (byte[] frame in Bus.Traffic())
                        Push(frame);
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                try
                {
                    _client = _listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    Serve();
                }
                catch (Exception)
                {
                    // the client went away
                }
                _client.Close();
                _client = null;
                SessionOpen = false;
                Bus.Listening = false;
            }
        }

        private void Serve()
        {
            byte[] pending = new byte[0];
            byte[] chunk = new byte[4096];
            int read;
            while ((read = _client.Receive(chunk)) > 0)
            {
                byte[] buffer = new byte[pending.Length + read];
                Array.Copy(pending, buffer, pending.Length);
                Array.Copy(chunk, 0, buffer, pending.Length, read);
                pending = Bus.Kind == BusKind.Multisense ? ServePCI(buffer) : ServeRaw(buffer);
            }
        }

        /// <summary>Frames raw SenseNET polls; returns the bytes left for later.</summary>
        private byte[] ServeRaw(byte[] buffer)
        {
            byte[] frame;
            try
            {
                while (SenseNETProtocol.IsCompleteMessage(buffer, out frame, out buffer))
                {
                    if (frame.Length > 0 && frame[0] == 0x00)
                        frame = Skip(frame, 1);
                    if (frame.Length > 0 && SenseNETProtocol.IsValidMsg(frame))
                        foreach (byte[] reply in Bus.Dispatch(frame))
                            Write(reply);
                }
            }
            catch (SenseNETProtocolException)
            {
                return new byte[0];
            }
            return buffer;
        }

        /// <summary>Frames PCI requests; returns the bytes left for later.</summary>
        private byte[] ServePCI(byte[] buffer)
        {
            byte[] message;
            while (PCIProtocol.IsCompleteMessage(buffer, out message, out buffer))
            {
                PCInterfaceProtocol.Command type = PCIProtocol.MsgTypeReceived(message);
                if (type == PCInterfaceProtocol.Command.OpenSession && RefuseSessions)
                {
                    Write(CreateNackMsg(NACKErrorCode.CommunicationSessionInconclusive));
                }
                else if (type == PCInterfaceProtocol.Command.OpenSession)
                {
                    SessionOpen = true;
                    Write(CreateAcceptedMsg(Bus.Head.Address, (byte)Bus.Head.Type, PCIProtocol.CurrentPCIVersion));
                }
                else if (!SessionOpen)
                {
                    Write(CreateNackMsg(NACKErrorCode.SessionNotOpen));
                }
                else if (type == PCInterfaceProtocol.Command.SendCommand)
                {
                    byte[] poll = PCIProtocol.DecodeSNMsgReceived(message);
                    if (!SenseNETProtocol.IsValidMsg(poll))
                    {
                        Write(CreateNackMsg(NACKErrorCode.InvalidPacketValueOrChecksum));
                        continue;
                    }
                    Write(CreateAckMsg());
                    foreach (byte[] reply in Bus.Dispatch(poll))
                        Write(CreateSNMsgReceived(reply));
                }
                else
                {
                    if (type == PCInterfaceProtocol.Command.Listen || type == PCInterfaceProtocol.Command.StopListen)
                        Bus.Listening = type == PCInterfaceProtocol.Command.Listen;
                    else if (type == PCInterfaceProtocol.Command.CloseSession)
                        SessionOpen = false;
                    else if (type != PCInterfaceProtocol.Command.Heartbeat)
                    {
                        Write(CreateNackMsg(NACKErrorCode.GeneralInvalidMessage));
                        continue;
                    }
                    else if (IgnoreHeartbeats)
                        continue;
                    Write(CreateAckMsg());
                }
            }
            return buffer;
        }

        private void Write(byte[] data)
        {
            lock (_writeLock)
            {
                Socket client = _client;
                if (client != null)
                    client.Send(data);
            }
        }

        /// <summary>A PCI frame the device sends, laid out as at the top of PCIProtocol.cs.</summary>
        private static byte[] CreatePCIFrame(PCInterfaceProtocol.Command type, params byte[] payload)
        {
            var frame = new List<byte> { 0x02, (byte)type, (byte)(payload.Length >> 8), (byte)payload.Length };
            frame.AddRange(payload);
            frame.Add((byte)frame.Skip(1).Sum(b => b));
            frame.Add(0x03);
            return frame.ToArray();
        }

        private static byte[] CreateAcceptedMsg(byte displayAddress, byte displayType, byte protocolVersion) { return CreatePCIFrame(PCInterfaceProtocol.Command.CommunicationSessionStarted, displayAddress, displayType, protocolVersion); }
        private static byte[] CreateAckMsg() { return CreatePCIFrame(PCInterfaceProtocol.Command.Acknoledge); }
        private static byte[] CreateNackMsg(NACKErrorCode code) { return CreatePCIFrame(PCInterfaceProtocol.Command.Nack, (byte)code); }
        private static byte[] CreateSNMsgReceived(byte[] senseNETMsg) { return CreatePCIFrame(PCInterfaceProtocol.Command.SendMsgBetweenCompatibleDevices, senseNETMsg); }

        private static byte[] Skip(byte[] source, int count)
        {
            byte[] result = new byte[source.Length - count];
            Array.Copy(source, count, result, 0, result.Length);
            return result;
        }
    }
}
