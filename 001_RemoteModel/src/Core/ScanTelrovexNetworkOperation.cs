using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Model;
using SenseNET;
using CommandModuleSettings = RemoteModel.Model.CommandModuleSettings;

namespace RemoteModel.Core
{
    /// <summary>
    /// Scans the network of a Telrovex command module as the display's cluster is refreshed: the
    /// command module's network maps give the devices it supervises, each is queried with a Query
    /// V2 poll, and the bus map goes to the command module's bus setup, whose scan progress ends
    /// at 16.
    /// </summary>
    public class ScanTelrovexNetworkOperation : ScanMultisenseNetworkOperation
    {
        #region Constructor

        public ScanTelrovexNetworkOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, Device device)
            : base(repository, comManager, timeoutTimer, device)
        {
        }

        #endregion

        #region Network kind

        protected override Command MemberReply
        {
            get { return Command.QueryV2; }
        }

        protected override int MaxScanProgress
        {
            get { return 16; }
        }

        protected override byte[] CreateMemberPoll(byte address)
        {
            return SenseNETMessageEncoding.CreateQueryV2Poll(address);
        }

        protected override Device DecodeMember(byte[] message)
        {
            bool isMultisense;
            return SenseNETProtocolToModelConverter.CreateNewDevice(SenseNETMessageDecoding.DecodeQueryResponse(message), _commandAddress, out isMultisense);
        }

        /// <summary>
        /// The command module keeps its own bus setup and takes the bus map and detector count.
        /// </summary>
        protected override void StoreBusSetup(DeviceBusSetupMultisense busSetup)
        {
            if (_commandDevice.Settings is CommandModuleSettings)
            {
                DeviceBusSetup setup = ((CommandModuleSettings)_commandDevice.Settings).DevBusSetup;
                setup.BusDevices = busSetup.BusDevices;
                setup.Detectors = busSetup.Detectors;
            }
        }

        #endregion
    }
}
