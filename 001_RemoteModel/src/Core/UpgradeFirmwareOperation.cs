using System;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Model;

namespace RemoteModel.Core
{
    public class UpgradeFirmwareOperation : BaseOperation
    {
        MultisenseDisplay _display;
        string _folderPath;
        Release _release;
        bool _autoReboot;
        UpgradeMode _mode;

        #region Constructor

        public UpgradeFirmwareOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, MultisenseDisplay display, string folderPath, bool autoReboot, UpgradeMode mode)
            : this(repository, comManager, timeoutTimer, display, folderPath, null, autoReboot, mode)
        {
        }

        public UpgradeFirmwareOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, MultisenseDisplay display, string folderPath, Release release, bool autoReboot, UpgradeMode mode)
        {
            Operation = MainState.UpgradingFirmware;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _display = display;
            _folderPath = folderPath;
            _release = release;
            _autoReboot = autoReboot;
            _mode = mode;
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
