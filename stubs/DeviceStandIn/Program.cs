// Device stand-in program: mono DeviceStandIn.exe <port> <Telrovex|Multisense> [accessCode]
// Listens on 127.0.0.1:<port>, prints "READY <port>", and serves clients one after another until killed.
using System;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            BusKind kind;
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], out port) || !Enum.TryParse(args[1], true, out kind))
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe <port> <Telrovex|Multisense> [accessCode]");
                return 2;
            }
            StandIn standIn = new StandIn(kind, args.Length > 2 ? int.Parse(args[2]) : 0);
            Console.WriteLine("READY " + standIn.Start(port));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
