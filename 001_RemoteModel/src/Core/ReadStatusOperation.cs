using System;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Model;

namespace RemoteModel.Core
{
    public class ReadStatusOperation : BaseOperation
    {
        #region Constructor

        public ReadStatusOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, MultisenseDetector detector)
        {
            Operation = MainState.ReadingStatus;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandDevice = detector;
            _commandAddress = detector.Address;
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
