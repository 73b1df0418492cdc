using System;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Model;

namespace RemoteModel.Core
{
    public class IsolateOperation : BaseOperation
    {
        bool _isolate;

        #region Constructor

        public IsolateOperation(IComManager comManager, ITimer timeoutTimer, byte commandAddress, bool isolate)
        {
            Operation = MainState.Isolating;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _commandState = CommandState.SendingCommand;
            _commandAddress = commandAddress;
            _isolate = isolate;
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
