// Library example: joins ComManager, Core and DeviceRepository with ThreadTimers (a console program has no dispatcher,
// so the timers tick on pool threads), connects over Ethernet, scans the bus and prints the devices found.
// Usage: DiscoveryExample.exe <port> [Telrovex|Multisense] [accessCode] [host]   (defaults: Telrovex, 0, 127.0.0.1)
using System;
using System.Net;
using System.Threading;
using Connection;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Core;
using RemoteModel.Model;

namespace DiscoveryExample
{
    public static class Program
    {
        /// <summary>
        /// Exit codes: 2 for a missing or unparsable port, 1 for a connect or scan that fails or
        /// times out, and 0 after the devices are printed.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: DiscoveryExample.exe <port> [Telrovex|Multisense] [accessCode] [host]");
                return 2;
            }
            // Only the word Multisense, in any letter case, selects the Multisense connect that
            // uses the access code; any other second argument connects through the Ethernet
            // converter.
            bool multisense = args.Length > 1 && args[1].Equals("Multisense", StringComparison.OrdinalIgnoreCase);
            int accessCode = args.Length > 2 ? int.Parse(args[2]) : 0;
            IPAddress host = args.Length > 3 ? IPAddress.Parse(args[3]) : IPAddress.Loopback;

            var comManager = new ComManager(new ConnectionFactory(), new ThreadTimer(), new ThreadTimer(), new ThreadTimer());
            var repository = new DeviceRepository();
            var core = new Core(comManager, new ThreadTimer(), repository);
            // The handler keeps the latest finished operation and sets the event; as an
            // AutoResetEvent, each WaitOne below takes one finish, so the connect, the scan and
            // the disconnect are awaited in turn.
            var finished = new AutoResetEvent(false);
            OperationFinishedEventArgs last = null;
            core.OperationFinished += (s, e) => { last = e; finished.Set(); };

            if (multisense)
                core.ConnectEthernet(host, port, accessCode);
            else
                core.ConnectEthernetConverter(host, port);
            // A Multisense connect finishes once, after its initial sequence.
            if (!finished.WaitOne(30000) || last.Error != null || core.CurrentState != MainState.Idle)
            {
                // Names the error's exception type when there is one; otherwise shows the current
                // state, as after a timeout or a finish that left the core not Idle.
                Console.Error.WriteLine("Connect failed: " + (last != null && last.Error != null ? last.Error.GetType().Name : core.CurrentState.ToString()));
                return 1;
            }

            Console.WriteLine("Scanning addresses 1 to 16...");
            core.StartScanBus(1, 16, 0, 500);
            if (!finished.WaitOne(60000) || last.Error != null)
            {
                Console.Error.WriteLine("Scan failed.");
                return 1;
            }
            // Columns: address right-aligned in 3 characters, device type left-aligned in 24,
            // firmware version in 8, then the device text.
            foreach (Device device in repository.DeviceCollection)
                Console.WriteLine("{0,3}  {1,-24} fw {2,-8} {3}", device.Address, device.Settings.DevInfo.DeviceType, device.Settings.DevInfo.FwVersion, device.Settings.DevInfo.DeviceText);

            core.Disconnect();
            // Gives the disconnect up to five seconds to report its finish; the exit code is 0
            // whether or not it does.
            finished.WaitOne(5000);
            return 0;
        }
    }
}
