using System;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Model;

namespace RemoteModel.Core
{
    public class StartFastLearnOperation : BaseOperation
    {
        #region Constructor

        public StartFastLearnOperation(IComManager comManager, ITimer timeoutTimer, byte commandAddress)
        {
            Operation = MainState.StartingFastLearn;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
            _commandAddress = commandAddress;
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
