using System;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Model;

namespace RemoteModel.Core
{
    public class ScanBusOperation : BaseOperation
    {
        byte _startAddress;
        byte _endAddress;
        int _retries;
        int _scanTimeout;

        #region Constructor

        public ScanBusOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, byte startAddress, byte endAddress, int retries, int scanTimeout)
        {
            Operation = MainState.BusScanning;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _startAddress = startAddress;
            _endAddress = endAddress;
            _retries = retries;
            _scanTimeout = scanTimeout;
        }

        #endregion

        public override void Start()
        {
            throw new NotImplementedException();
        }

        public override void HandleTimeoutExpired()
        {
            throw new NotImplementedException();
        }
    }
}
