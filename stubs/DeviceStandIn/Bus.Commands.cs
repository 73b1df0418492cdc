// Device stand-in: applies the device command polls (layouts: stubs/Libraries/SenseNET/SenseNETMessageEncoding.Commands.cs)
// to the device state of SimDevice.Commands.cs. Commands get no reply; address 0 reaches every device.
using System;
using System.Collections.Generic;
using SenseNET;

namespace DeviceStandIn
{
    public partial class Bus
    {
        partial void RegisterCommands()
        {
            Handlers[Command.Reset] = (d, poll) => Apply(d, x => x.Reset());
            Handlers[Command.CommandModuleReset] = (d, poll) => Apply(null, x => { if (x.Type == DeviceType.TelrovexCommandModule) x.Reset(); });
            Handlers[Command.Isolate] = (d, poll) => Apply(d, x => x.Isolated = Flag(poll));
            Handlers[Command.ProgrammedIsolate] = (d, poll) => Apply(d, x => x.ProgrammedIsolate = Flag(poll));
            Handlers[Command.LatchRelays] = (d, poll) => Apply(d, x => x.LatchedRelays = (BasicStatusFlags)SenseNETFrame.Payload(poll)[0]);
            Handlers[Command.ExecuteOperation] = (d, poll) => Apply(d, x =>
            {
                var operation = (ExecuteOperationID)SenseNETFrame.Payload(poll)[0];
                if (operation == ExecuteOperationID.START_PIPE_CALIBRATION)
                    x.PipeCalibration = true;
                else if (operation == ExecuteOperationID.START_FAST_LEARN)
                    x.FastLearn = true;
            });
        }

        /// <summary>Applies a command to the polled device, or to every device for address 0; no reply.</summary>
        private IEnumerable<byte[]> Apply(SimDevice device, Action<SimDevice> command)
        {
            foreach (SimDevice target in device == null ? Devices : new List<SimDevice> { device })
                command(target);
            return null;
        }

        private static bool Flag(byte[] poll)
        {
            return SenseNETFrame.Payload(poll)[0] != 0;
        }
    }
}
