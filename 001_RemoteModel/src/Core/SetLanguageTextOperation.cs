using System;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Model;

namespace RemoteModel.Core
{
    public class SetLanguageTextOperation : BaseOperation
    {
        string _filePath;

        #region Constructor

        public SetLanguageTextOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, string filePath)
        {
            Operation = MainState.SettingLanguageText;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _filePath = filePath;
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
