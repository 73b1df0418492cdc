// Device stand-in: the simulated bus. Each job area fills the handler table from its own partial
// file (Bus.Discovery.cs, Bus.Settings.cs, ...) through its Register method, and adds the device
// state it needs to SimDevice in a partial file of its own, set up in the matching Init method.
using System;
using System.Collections.Generic;
using System.Linq;
using SenseNET;

namespace DeviceStandIn
{
    public enum BusKind
    {
        Telrovex,
        Multisense
    }

    /// <summary>
    /// One device on the bus.
    /// </summary>
    public partial class SimDevice
    {
        public byte Address { get; private set; }
        public DeviceType Type { get; set; }
        public Bus Bus { get; private set; }

        public SimDevice(Bus bus, byte address, DeviceType type)
        {
            Bus = bus;
            Address = address;
            Type = type;
            InitDiscovery();
            InitSettings();
            InitLive();
            InitLogs();
            InitFiles();
        }

        partial void InitDiscovery();
        partial void InitSettings();
        partial void InitLive();
        partial void InitLogs();
        partial void InitFiles();
    }

    /// <summary>
    /// The devices and the dispatcher. Polls are answered on the link thread under a lock on the
    /// bus, so tests that touch device state take the same lock.
    /// </summary>
    public partial class Bus
    {
        public BusKind Kind { get; private set; }
        /// <summary>The display's access code (Multisense).</summary>
        public int AccessCode { get; set; }
        /// <summary>Set while a Multisense PC interface is listening to the bus.</summary>
        public bool Listening { get; set; }
        public List<SimDevice> Devices { get; private set; }

        /// <summary>
        /// Replies to a '>' poll, as whole SenseNET frames, by its command. The device is the polled
        /// one, or null for address 0.
        /// </summary>
        public Dictionary<Command, Func<SimDevice, byte[], IEnumerable<byte[]>>> Handlers { get; private set; }
        /// <summary>Replies to a short ('@') poll; same arguments.</summary>
        public Func<SimDevice, byte[], IEnumerable<byte[]>> ShortPollHandler { get; set; }

        public Bus(BusKind kind, int accessCode)
        {
            Kind = kind;
            AccessCode = accessCode;
            Handlers = new Dictionary<Command, Func<SimDevice, byte[], IEnumerable<byte[]>>>();
            Devices = new List<SimDevice>();
            if (kind == BusKind.Telrovex)
            {
                Devices.Add(new SimDevice(this, 1, DeviceType.TelrovexCommandModule));
                Devices.Add(new SimDevice(this, 2, DeviceType.Stratos));
                Devices.Add(new SimDevice(this, 3, DeviceType.Stratos));
                Devices.Add(new SimDevice(this, 5, DeviceType.StratosNano));
            }
            else
            {
                Devices.Add(new SimDevice(this, 1, DeviceType.Display));
                Devices.Add(new SimDevice(this, 2, DeviceType.MultisenseDetector));
                Devices.Add(new SimDevice(this, 3, DeviceType.MultisenseDetector));
                Devices.Add(new SimDevice(this, 4, DeviceType.Detector));
            }
            RegisterDiscovery();
            RegisterSettings();
            RegisterCommands();
            RegisterLive();
            RegisterLogs();
            RegisterFiles();
        }

        partial void RegisterDiscovery();
        partial void RegisterSettings();
        partial void RegisterCommands();
        partial void RegisterLive();
        partial void RegisterLogs();
        partial void RegisterFiles();

        /// <summary>The display (Multisense) or command module (Telrovex).</summary>
        public SimDevice Head { get { return Devices[0]; } }

        public SimDevice Find(byte address)
        {
            return Devices.FirstOrDefault(d => d.Address == address);
        }

        /// <summary>
        /// Answers one valid poll. An absent address, an unknown command or a reply that is not a
        /// poll gets no reply.
        /// </summary>
        public IEnumerable<byte[]> Dispatch(byte[] poll)
        {
            if (poll.Length < 2 || (poll[0] != (byte)StartChar.Poll && poll[0] != (byte)StartChar.Short))
                return Enumerable.Empty<byte[]>();
            byte address = (byte)(poll[1] - 0x80);
            Func<SimDevice, byte[], IEnumerable<byte[]>> handler;
            if (poll[0] == (byte)StartChar.Short)
                handler = ShortPollHandler;
            else if (poll.Length < 3 || !Handlers.TryGetValue((Command)poll[2], out handler))
                handler = null;
            SimDevice device = Find(address);
            if (handler == null || (device == null && address != 0))
                return Enumerable.Empty<byte[]>();
            lock (this)
            {
                return (handler(device, poll) ?? Enumerable.Empty<byte[]>()).ToList();
            }
        }
    }
}
