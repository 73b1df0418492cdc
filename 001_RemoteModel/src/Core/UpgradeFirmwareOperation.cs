using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Upgrades a display from the binaries in a folder by the steps of a release: the one given,
    /// or else the Release.xml file of the folder. The steps the mode selects run in order, each
    /// on the FileID named as its Binary: a copy step writes its file to the display
    /// (WriteFileOperation), and an upgrade step writes it and then has the display upgrade from it
    /// (UpgradeFileOperation). A failed step runs again up to its Retries. With autoReboot the
    /// display is reset at the end (ResetOperation). Progress is shared out by the steps' Weight.
    /// </summary>
    public class UpgradeFirmwareOperation : BaseOperation
    {
        #region Attributes

        private const string ReleaseFileName = "Release.xml";

        private MultisenseDisplay _display;
        private string _folderPath;
        private Release _release;
        private bool _autoReboot;
        private UpgradeMode _mode;
        private UpgradeState _upgradeState;
        private List<Step> _steps;
        private int _stepIndex;
        private int _retries;
        private double _doneWeight;
        private double _totalWeight;
        private BaseOperation _current;

        #endregion

        #region Constructors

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
            _upgradeState = UpgradeState.Idle;
        }

        #endregion

        #region Overrides

        public override void Start()
        {
            try
            {
                if (_release == null)
                    using (var reader = new StreamReader(Path.Combine(_folderPath, ReleaseFileName)))
                        _release = (Release)new XmlSerializer(typeof(Release)).Deserialize(reader);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                OnOperationFinished(Operation, new RemoteModelException("The release of " + _folderPath + " can not be read: " + ex.Message));
                return;
            }

            _steps = (_release.Steps ?? new List<Step>()).Where(IsSelected).ToList();
            _totalWeight = _steps.Sum(s => s.Weight);
            _upgradeState = UpgradeState.Upgrading;
            // No heartbeat while the display is flashed; Core turns it back on when the operation ends.
            _comManager.ShallContinueHeartbeat = false;
            StartStep();
        }

        /// <summary>
        /// A cancellable step is cancelled at once; any other step runs to its end and the upgrade
        /// stops before the next one.
        /// </summary>
        public override void Cancel()
        {
            UserRequest = AsyncUserRequest.Aborting;
            if (_current != null && _stepIndex < _steps.Count && _steps[_stepIndex].Cancellable)
                _current.Cancel();
        }

        public override void HandleMessageSent(byte[] message)
        {
            _current?.HandleMessageSent(message);
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            _current?.HandleMessageReceived(message, nack);
        }

        public override void HandleTimeoutExpired()
        {
            _current?.HandleTimeoutExpired();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Display binaries are the DCU and language ones, the others are the detectors'. None
        /// selects no step.
        /// </summary>
        private bool IsSelected(Step step)
        {
            string binary = step.Binary.ToString();
            bool display = binary.StartsWith("Dcu") || binary.StartsWith("Lang");
            return _mode == UpgradeMode.All || (_mode == UpgradeMode.Display && display) || (_mode == UpgradeMode.Detectors && !display);
        }

        private FileID StepFileID()
        {
            return (FileID)Enum.Parse(typeof(FileID), _steps[_stepIndex].Binary.ToString());
        }

        /// <summary>
        /// Writes the file of the current step; after the last step it reboots or finishes.
        /// </summary>
        private void StartStep()
        {
            if (_stepIndex == _steps.Count)
            {
                if (_autoReboot)
                {
                    _upgradeState = UpgradeState.Rebooting;
                    Run(new ResetOperation(_comManager, _timeoutTimer, _display.Address));
                }
                else
                {
                    _upgradeState = UpgradeState.Idle;
                    OnOperationFinished(Operation);
                }
                return;
            }

            Step step = _steps[_stepIndex];
            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), nameof(StartStep), "Step " + (_stepIndex + 1) + "/" + _steps.Count + ": " + step.Action + " " + step.FileName);
            FileProgress = new FileProgressInfo(0, 0, StepFileID());
            try
            {
                Run(new WriteFileOperation(_repository, _comManager, _timeoutTimer, _display, Path.Combine(_folderPath, step.FileName), StepFileID()));
            }
            catch (RemoteModelException ex)
            {
                _upgradeState = UpgradeState.Idle;
                OnOperationFinished(Operation, ex);
            }
        }

        private void Run(BaseOperation operation)
        {
            _current = operation;
            _current.PropertyChanged += Current_PropertyChanged;
            _current.OperationFinished += Current_OperationFinished;
            SubOperation = _current.Operation;
            _current.Start();
        }

        /// <summary>
        /// An upgrade step spends the first half of its weight writing and the second upgrading.
        /// </summary>
        private void Current_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BaseOperation current = (BaseOperation)sender;
            if (e.PropertyName == nameof(FileProgress))
            {
                FileProgress = current.FileProgress;
            }
            else if (e.PropertyName == nameof(ReceptionProgress) && _stepIndex < _steps.Count)
            {
                Step step = _steps[_stepIndex];
                double share = step.Action == UpgradeAction.Upgrade ? 0.5 : 1;
                double done = current is UpgradeFileOperation ? 0.5 : 0;
                CalculateReceptionProgressPercentage(_doneWeight + step.Weight * (done + share * current.ReceptionProgress / 100), _totalWeight);
            }
        }

        private void Current_OperationFinished(object sender, OperationFinishedEventArgs e)
        {
            BaseOperation finished = _current;
            finished.PropertyChanged -= Current_PropertyChanged;
            finished.OperationFinished -= Current_OperationFinished;
            _current = null;

            if (_upgradeState == UpgradeState.Rebooting)
            {
                _upgradeState = UpgradeState.Idle;
                OnOperationFinished(Operation, e.Error);
            }
            else if (e.Error != null)
            {
                if (_retries < _steps[_stepIndex].Retries && UserRequest == AsyncUserRequest.None)
                {
                    _retries++;
                    DebugTrace.WriteLine(DebugTrace.TraceType.Error, ToString(), nameof(Current_OperationFinished), "Step failed, retry " + _retries + ": " + e.Error.Message);
                    StartStep();
                    return;
                }
                _upgradeState = UpgradeState.Idle;
                OnOperationFinished(Operation, e.Error);
            }
            else if (UserRequest == AsyncUserRequest.Aborting)
            {
                DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), nameof(Current_OperationFinished), "Firmware upgrade aborted.");
                _upgradeState = UpgradeState.Idle;
                UserRequest = AsyncUserRequest.Aborted;
                OnOperationFinished(Operation);
            }
            else if (finished is WriteFileOperation && _steps[_stepIndex].Action == UpgradeAction.Upgrade)
            {
                Run(new UpgradeFileOperation(_repository, _comManager, _timeoutTimer, _display, StepFileID()));
            }
            else
            {
                _doneWeight += _steps[_stepIndex].Weight;
                CalculateReceptionProgressPercentage(_doneWeight, _totalWeight);
                _stepIndex++;
                _retries = 0;
                StartStep();
            }
        }

        #endregion
    }
}
