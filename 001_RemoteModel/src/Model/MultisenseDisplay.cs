/*
 * Multisense display module that adds a network status to the inherited command module state.
 */
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    public class MultisenseDisplay : CommandModule
    {
        private DeviceExtendedStatus _networkStatus;
        public DeviceExtendedStatus NetworkStatus
        {
            get { return _networkStatus; }
            set { SetProperty(ref _networkStatus, value); }
        }       

        /// <summary>
        /// Settings and NetworkStatus start as empty instances and are never null after
        /// construction.
        /// </summary>
        public MultisenseDisplay(byte address) : base(address)
        {
            Settings = new MultisenseDisplaySettings();
            NetworkStatus = new DeviceExtendedStatus();
        }
    }
}
