using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Microsoft.Practices.Prism.Commands;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Core;
using RemoteModel.Exceptions;
using RemoteModel.Model;
using RemoteModel.ServiceFaultConfiguration;
using RemoteSW.Languages;
using RemoteSW.Models;
using RemoteSW.Views;
using RemoteSW.LangResources;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Main window view model. It keeps one slot per bus address in _allDevices, tracks the
    /// selected device, and enables commands according to the core's state.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        public DeviceInfoView SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                // The setter resolves the repository device for the address. The result is null
                // when that address has not been read yet, and SelectionChanged then starts a
                // quick query for it.
                if (value != null)
                {
                    _currentDevice = _repository.GetDevice(value.DeviceAddress);
                    _currentDevice = _repository.GetDevice(value.DeviceAddress);
                }
                else
                {
                    _currentDevice = null;
                }
                // _currentDevice is already set here, so the re-queried CanExecute methods see the
                // new device before the property change is raised.
                UpdateView();
                SetProperty(ref _selectedDevice, value, "SelectedDevice");
            }
        }

        /// <summary>
        /// DeviceCollection is based on Settings class. In this collection are only found, existing devices.
        /// </summary>
        public ObservableCollection<DeviceInfoView> FoundDevices
        {
            // Each read returns a new collection filtered on IsFound. Changing it does not change
            // _allDevices, so bindings see updates only after a change notification for
            // FoundDevices.
            get
            {
                return new ObservableCollection<DeviceInfoView>(_allDevices.Where(FilterFoundDevices));
            }
        }

        public ObservableCollection<DeviceInfoView> AllDevices
        {
            get
            {
                return _allDevices;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the connection is a Multisense connection.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the connection is a Multisense connection; otherwise, <c>false</c>.
        /// </value>
        public bool IsParent
        {
            get
            {
                return (_core.ConnectionInfo.DeviceConnection == DeviceConnection.Multisense);
            }
        }

        public string MainInformation
        {
            get
            {
                return _mainInformation;
            }
            set
            {
                SetProperty(ref _mainInformation, value, "MainInformation");
            }
        }

        public double CurrentProgressBar
        {
            get
            {
                return _core.ReceptionProgress;
            }
        }

        public bool ProgressBarVisibility
        {
            get
            {
                return this._progressBarVisibility;
            }
            set
            {
                SetProperty(ref this._progressBarVisibility, value, "ProgressBarVisibility");
            }
        }

        /// <summary>
        /// State in which core isn't working on something. This state is important because some of functionalities are possible only when there isn't operation in progress.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [core state free]; otherwise, <c>false</c>.
        /// </value>
        public bool CoreStateFree
        {
            get
            {
                // OpenHistogram sets OperationInProgress. This makes this property false even in
                // Idle, so every command gated on it is disabled.
                return _core.CurrentState == MainState.Idle && !_core.OperationInProgress;
            }
        }

        public bool MenuItemIsEnabled
        {
            get
            {
                return CoreStateFree;
            }
        }

        public bool MenuItemUpgradeIsEnabled
        {
            get
            {
                // This needs Idle and an Ethernet or Direct connection, and it ignores
                // OperationInProgress.
                if (_core.CurrentState == MainState.Idle &&
                    (_core.ConnectionInfo.Type == ConnectionType.Ethernet || _core.ConnectionInfo.Type == ConnectionType.Direct)
                    )
                {
                    return CheckUpgradeCompatibilityVersion();
                }
                return false;
            }
        }

        private bool CheckUpgradeCompatibilityVersion()
        {
            // The list holds one supported version.
            List<RemoteSW.Models.Version> supportedVersions = new List<RemoteSW.Models.Version>();
            supportedVersions.Add(new Models.Version(1, 1, 13));
            if (_repository.DeviceCollection.Count > 0)
            {
                // Only the first MultisenseDisplay in the repository decides the result. With no
                // display, or an empty repository, the result is false.
                foreach (var device in _repository.DeviceCollection)
                {
                    if (device is MultisenseDisplay)
                    {
                        string version = device.Settings.DevInfo.FwVersion;
                        return RemoteSW.Models.SupportedVersions.IsCurrentVersionSupported(supportedVersions, new RemoteSW.Models.Version(version));
                    }
                }
            }
            return false;
        }

        public bool CommandsFileEnabled
        {
            get
            {
                // File commands also stay available while disconnected, unlike the device
                // commands.
                return CoreStateFree || _core.CurrentState == MainState.Disconnected;
            }
        }

        #region Constructor
        public MainViewModel(ICore core, IComManager commanager, IDeviceRepository repository, ITranslator translator, ViewModelLocator locator)
            :base(translator)
        {
            _core = core;
            // OnDispose removes the core, repository and com manager subscriptions made here.
            _core.PropertyChanged += Core_PropertyChanged;
            _core.OperationFinished += _core_OperationFinished;

            _repository = repository;
            _repository.DeviceCollection.CollectionChanged += DeviceCollection_CollectionChanged;

            _commanager = commanager;
            _commanager.ConnectedChanged += Commanager_ConnectedChanged;

            _locator = locator;
            _allDevices = new ObservableCollection<DeviceInfoView>();
            // UpdateView dereferences every command, so the commands must exist before any path
            // reaches UpdateView.
            CommandsCreation();
        }


        /// <summary>
        /// Called when window is closing to cleanup the subscriptions
        /// </summary>
        public void OnDispose()
        {
            // Disconnect is attempted only when not already disconnected.
            if (_core != null && _core.CurrentState != MainState.Disconnected)
            {
                try
                {
                    _core.Disconnect();
                }
                catch (InvalidOperationException)
                {
                    // If Disconnect throws InvalidOperationException, the handlers below are
                    // removed all the same.
                }
                // No handling: Already disconnected
            }
            _core.PropertyChanged -= Core_PropertyChanged;
            _core.OperationFinished -= _core_OperationFinished;

            _repository.DeviceCollection.CollectionChanged -= DeviceCollection_CollectionChanged;
            _commanager.ConnectedChanged -= Commanager_ConnectedChanged;
        }
        #endregion

        #region Commands
        public DelegateCommand ResetCommand { get; private set; }
        public DelegateCommand IsolateCommand { get; private set; }
        public DelegateCommand DeisolateCommand { get; private set; }
        public DelegateCommand OpenCommunicationSettingsCommand { get; private set; }
        public DelegateCommand OpenDeviceSettingsCommand { get; private set; }
        public DelegateCommand OpenBusViewerCommand { get; private set; }
        public DelegateCommand OpenChartRecordCommand { get; private set; }
        public DelegateCommand OpenEventLogCommand { get; private set; }
        public DelegateCommand OpenScanCommand { get; private set; }
        public DelegateCommand OpenHistogramCommand { get; private set; }
        public DelegateCommand OpenLanguageCommand { get; private set; }
        public DelegateCommand OpenRelaysCommand { get; private set; }
        public DelegateCommand OpenAboutCommand { get; private set; }
        public DelegateCommand SaveFunctionSettingsCommand { get; private set; }
        public DelegateCommand RestoreFunctionSettingsCommand { get; private set; }
        public DelegateCommand ComboSelectionChangedCommand { get; private set; }

        /// <summary>
        /// Creates the commands.
        /// </summary>
        private void CommandsCreation()
        {
            ResetCommand = new DelegateCommand(Reset, CanReset);
            IsolateCommand = new DelegateCommand(Isolate, CanIsolate);
            DeisolateCommand = new DelegateCommand(Deisolate, CanDeisolate);
            OpenCommunicationSettingsCommand = new DelegateCommand(OpenCommunicationSettings, CanOpenCommunicationsSettings);
            OpenDeviceSettingsCommand = new DelegateCommand(OpenDeviceSettings, CanOpenDeviceSettings);
            OpenBusViewerCommand = new DelegateCommand(OpenBusViewer, CanOpenBusViewer);
            OpenChartRecordCommand = new DelegateCommand(OpenChartRecord, CanOpenChartRecord);
            OpenEventLogCommand = new DelegateCommand(OpenEventLog, CanOpenEventLog);
            OpenHistogramCommand = new DelegateCommand(OpenHistogram, CanOpenHistogram);
            OpenScanCommand = new DelegateCommand(OpenScan, CanOpenScan);
            OpenLanguageCommand = new DelegateCommand(OpenLanguage, CanOpenLanguage);
            OpenRelaysCommand = new DelegateCommand(OpenRelays, CanOpenRelays);
            OpenAboutCommand = new DelegateCommand(OpenAbout, CanOpenAbout);
            SaveFunctionSettingsCommand = new DelegateCommand(SaveFunctionSettings, CanSaveFunctionSettings);
            RestoreFunctionSettingsCommand = new DelegateCommand(RestoreFunctionSettings, CanRestoreFunctionSettings);
            ComboSelectionChangedCommand = new DelegateCommand(SelectionChanged, CanSelectionChanged);
        }
        #endregion
        #region Commands Methods

        /// <summary>
        /// Method for handling after change in comboBox. Here we set new device to make ready for later operations.
        /// </summary>
        private void SelectionChanged()
        {
            // The query runs only for an address that has no repository entry. Known devices were
            // already resolved by the SelectedDevice setter.
            if (SelectedDevice != null && _repository.GetDevice(SelectedDevice.DeviceAddress) == null)
            {
                _currentDevice = null;
                try
                {
                    // The result arrives through OperationFinished with ReadingQuickQuery, which
                    // clears the status text.
                    _core.StartQuickQuery(SelectedDevice.DeviceAddress);
                    // The "looking for" text is set only if the query started without throwing.
                    // When it throws, UpdateView is also skipped.
                    MainInformation = _translator["MISC_LOOKING_FOR_DEVICE"] + " " + SelectedDevice.DeviceAddress;
                }
                catch (InvalidOperationException)
                {
                    return;
                    // No handling: QuickQuery cannot be performed now
                }
                UpdateView();
            }
        }

        /// <summary>
        /// Check method for SelectionChnaged command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanSelectionChanged()
        {
            return CoreStateFree;
        }

        /// <summary>
        /// Open AboutWindow command.
        /// </summary>
        private void OpenAbout()
        {
            OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.About, false, 0));
        }

        /// <summary>
        /// Check method for AboutWindow command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenAbout()
        {
            return true;
        }

        /// <summary>
        /// Reset command.
        /// </summary>
        private void Reset()
        {
            _core.StartGlobalReset();
        }

        /// <summary>
        /// Check method for Reset command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanReset()
        {
            return CoreStateFree;
        }

        /// <summary>
        /// Isolate command.
        /// </summary>
        private void Isolate()
        {
            // CanIsolate guarantees a non-null device that is not a TelrovexCommandModule.
            _core.StartIsolate(_currentDevice);
        }

        /// <summary>
        /// Check method for Isolate command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanIsolate()
        {
            return _currentDevice != null && CoreStateFree && !(_currentDevice is RemoteModel.Model.TelrovexCommandModule);
        }

        /// <summary>
        /// DeIsolate command.
        /// </summary>
        private void Deisolate()
        {
            _core.StartDeisolate(_currentDevice);
        }

        /// <summary>
        /// Check method for DeIsolate command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanDeisolate()
        {
            return _currentDevice != null && CoreStateFree && !(_currentDevice is RemoteModel.Model.TelrovexCommandModule);
        }

        /// <summary>
        /// Open CommunicationSettings command.
        /// </summary>
        private void OpenCommunicationSettings()
        {
            OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.CommunicationSettings, true, 0));
        }

        /// <summary>
        /// Check method for Commnnication Settings command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenCommunicationsSettings()
        {
            return CoreStateFree || _core.CurrentState == MainState.Disconnected;
        }

        /// <summary>
        /// Open DeviceSettings command.
        /// </summary>
        private void OpenDeviceSettings()
        {
            // CanOpenDeviceSettings guarantees _currentDevice is non-null here.
            OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.DeviceSettings, false, _currentDevice.Address));
        }

        /// <summary>
        /// Check method for DeviceSettings command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenDeviceSettings()
        {
            return CoreStateFree && _currentDevice != null;
        }

        /// <summary>
        /// Open BusViewer command.
        /// </summary>
        private void OpenBusViewer()
        {
            OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.BusViewer, false, 0));
        }

        /// <summary>
        /// Check method for BusViewer command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenBusViewer()
        {
            return CoreStateFree;
        }

        /// <summary>
        /// Open ChartRecord command.
        /// </summary>
        private void OpenChartRecord()
        {
            OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.SelectedChartMode, false, _currentDevice.Address));
        }

        /// <summary>
        /// Check method for ChartRecord command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenChartRecord()
        {
            if (_currentDevice != null && _commanager != null)
            {
                // Charts are refused for a Telrovex connection with display type 22. Otherwise
                // they need a Detector and no open relays window.
                if(!(_commanager.DeviceConnectionType == DeviceConnection.Telrovex && _commanager.DisplayType == 22))
                    return CoreStateFree && _currentDevice is RemoteModel.Model.Detector &&_locator.RelaysWin == null;
            }
            return false;
                
        }

        /// <summary>
        /// Open EventLog command.
        /// </summary>
        private void OpenEventLog()
        {
            // Telrovex detectors and command modules open the event log directly. Other devices
            // open the mode selection window first.
            if (_currentDevice is RemoteModel.Model.TelrovexDetector || _currentDevice is RemoteModel.Model.TelrovexCommandModule)
            {
                OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.EventLog, false, _currentDevice.Address));
            }
            else
            {
                OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.SelectedEventLogMode, false, _currentDevice.Address));
            }
        }

        /// <summary>
        /// Check method for EventLog command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenEventLog()
        {
            return _currentDevice != null && CoreStateFree && _currentDevice != null && _locator.RelaysWin == null;
        }

        /// <summary>
        /// Open Histogram command.
        /// </summary>
        private void OpenHistogram()
        {
            OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.Histogram, false, _currentDevice.Address));
            // The flag is set after the window request. It makes CoreStateFree false, but the
            // command states are re-queried only on the next UpdateView.
            _core.OperationInProgress = true;
        }

        /// <summary>
        /// Check method for Histogram command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenHistogram()
        {
            if (_currentDevice != null)
            {
                // The histogram and relays windows exclude each other: the histogram needs
                // RelaysWin null, and the relays command needs HistogramWin null.
                if(_locator != null)
                    return CoreStateFree && _currentDevice is RemoteModel.Model.Detector && _locator.RelaysWin == null;
                return CoreStateFree && _currentDevice is RemoteModel.Model.Detector;
            }
            return false;
        }
        /// <summary>
        /// Open ScanWin command.
        /// </summary>
        private void OpenScan()
        {
            OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.Scan, false, 0));
        }

        /// <summary>
        /// Check method for ScanWin command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenScan()
        {
            return CoreStateFree;
        }

        /// <summary>
        /// Open Language command.
        /// </summary>
        private void OpenLanguage()
        {
            OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.Language, false, 0));
        }

        /// <summary>
        /// Check method for Language command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenLanguage()
        {
            return true;
        }
        /// <summary>
        /// Open Relay commnad.
        /// </summary>
        private void OpenRelays()
        {
            OnWindowAction(new WindowActionEventArgs(WindowAction.Open, RemoteWindowType.Relays, false, _currentDevice.Address));
        }

        /// <summary>
        /// Check method for Relays command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanOpenRelays()
        {
            if (_currentDevice != null)
            {
                if (_locator != null)
                    return CoreStateFree && _currentDevice is RemoteModel.Model.TelrovexDetector && _locator.HistogramWin == null;

                return CoreStateFree && _currentDevice is RemoteModel.Model.TelrovexDetector;
            }
            return false;
        }

        /// <summary>
        /// Open SaveFunctionSettings command.
        /// </summary>
        private void SaveFunctionSettings()
        {
            // Cancelling the dialog does nothing. If the start throws InvalidOperationException,
            // the exception message is used as a translation key for the error shown.
            try
            {
                // Configure save file dialog box
                var dlg = new SaveFileDialog();
                dlg.Filter = _translator["SAVE_SETTINGS"] + " (*.dfs)|*.dfs";

                // Show save file dialog box
                var result = dlg.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    // The status text and progress bar are shown before the start call, so the
                    // catch block has to reset both.
                    MainInformation = _translator["MISC_SAVING"];
                    ProgressBarVisibility = true;
                    _core.StartSaveFunctionSettings(dlg.FileName);
                }
            }
            catch (InvalidOperationException ex)
            {
                MainInformation = "";
                ProgressBarVisibility = false;
                OnError(new ErrorMessageEventArgs(_translator[ex.Message], true));
            }
        }

        /// <summary>
        /// Check method for SaveFunctionSettings command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanSaveFunctionSettings()
        {
            return CoreStateFree;
        }

        /// <summary>
        /// Open Restore command.
        /// </summary>
        private void RestoreFunctionSettings()
        {
            try
            {
                // Configure open file dialog box
                var dlg = new OpenFileDialog();
                dlg.Filter = _translator["SAVE_SETTINGS"] + " (*.dfs)|*.dfs";

                // Show open file dialog box
                var result = dlg.ShowDialog();

                // Process open file dialog box results
                if (result == true)
                {
                    MainInformation = _translator["MISC_RESTORING"];
                    ProgressBarVisibility = true;
                    // Success and failure are both reported through OperationFinished with
                    // RestoringFunctionSettings, which hides the progress bar again.
                    _core.StartRestoreFunctionSettings(dlg.FileName, -1);
                }
            }
            catch (InvalidOperationException ex)
            {
                MainInformation = "";
                ProgressBarVisibility = false;
                OnError(new ErrorMessageEventArgs(_translator[ex.Message], true));
            }
        }

        /// <summary>
        /// Check method for Restore command. It checks if methid can be executed.
        /// </summary>
        /// <returns></returns>
        private bool CanRestoreFunctionSettings()
        {
            return CoreStateFree;
        }

        /// <summary>
        /// Method for sending request to Core to put new Language File for Multisense device.
        /// </summary>
        /// <param name="filePath">Path to file with translation on Multisense Device.</param>
        public void SetLanguageText(string filePath)
        {
            try
            {
                // The language file is sent only when connected. Otherwise a communications fault
                // message is shown instead.
                if (_core.CurrentState != MainState.Disconnected)
            {
                MainInformation = _translator["COMMON_LOADING_FILE"];
                _core.SetLanguageText(filePath);
                }
            else
            {
                OnError(new ErrorMessageEventArgs(_translator["E_COMMSFAULT"], true));
            }
            }
            catch (InvalidOperationException ex)
            {
                MainInformation = "";
                OnError(new ErrorMessageEventArgs(_translator[ex.Message], true));
            }
        }
        #endregion
        #region PropertyChanged methods
        /// <summary>
        /// Handles the PropertyChanged event of the Core control. This method is used for handling ProgressBarValue and UpdateView().
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Core_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any state change first re-queries all command states, then handles the specific
            // states.
            if (e.PropertyName == "CurrentState")
            {
                UpdateView();
                switch (_core.CurrentState)
                {
                    case MainState.Disconnected:
                    case MainState.Disconnecting:
                        _allDevices.Clear();
                        OnPropertyChanged(() => FoundDevices);
                        break;
                    case MainState.Connecting:
                        if (_commanager.DeviceConnectionType == DeviceConnection.Telrovex)
                        {
                            _allDevices.Clear();
                            OnPropertyChanged(() => FoundDevices);
                        }
                        break;
                    case MainState.Idle:
                        break;
                }
            }
            if (e.PropertyName == "ReceptionProgress")
            {
                // CurrentProgressBar reads the core directly, so only the notification needs
                // forwarding.
                OnPropertyChanged(() => CurrentProgressBar);
            }
        }

        /// <summary>
        /// Handles the OperationFinished event of the Core control. This method is used for clearing DeviceRepository on Telrovex devices on Operation.Connecting and cleaning Action cases on Operation.Disconnected.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RemoteModel.Core.OperationFinishedEventArgs"/> instance containing the event data.</param>
        private void _core_OperationFinished(object sender, RemoteModel.Core.OperationFinishedEventArgs e)
        {
            // The first switch runs for every finished operation. The second runs only when the
            // operation did not finish correctly, so a failed save or restore clears the status
            // twice before the error is shown.
            switch (e.Operation)
            {
                // Disconnecting resets the selection and the command module tracking, so the next
                // connection does not inherit the old parent address.
                case MainState.Disconnected:
                case MainState.Disconnecting:
                    MainInformation = "";
                    SelectedDevice = null;
                    _currentDevice = null;
                    _commandModuleAddress = 0;
                    _isCommandModuleFound = false;
                    _repository.ClearCollection();
                    break;
                case MainState.Connecting:
                    // A Telrovex connection starts with an empty repository.
                    if (_commanager.DeviceConnectionType == DeviceConnection.Telrovex)
                    {
                        _repository.ClearCollection();
                    }
                    break;
                case MainState.ReadingQuickQuery:
                    MainInformation = "";
                    break;
                case MainState.SettingLanguageText:
                    MainInformation = "";
                    // The update message is shown only when there was no error. A failure is
                    // reported by the second switch.
                    if (e.Error == null)
                    {
                        OnInformation(new MessageEventArgs(_translator["MSG_INFO_UPDATE"]));
                    }
                    break;
                case MainState.LatchingRelays:
                    break;
                case MainState.ReadingSettings:
                case MainState.WritingSettings:
                    // Reading or writing settings can change the device text, so the listed entry
                    // is refreshed.
                    UpdateDeviceInfo();
                    break;
                case MainState.SavingFunctionSettings:
                case MainState.RestoringFunctionSettings:
                    MainInformation = "";
                    ProgressBarVisibility = false;
                    break;
                case MainState.SettingsRelays:
                    break;
            }
            if (!e.IsFinishedCorrectly)
            {
                switch (e.Operation)
                {
                    case RemoteModel.Core.MainState.Resetting:
                    case RemoteModel.Core.MainState.Isolating:
                        // Reset and isolate failures produce a message only for timeouts; other
                        // errors show nothing.
                        if (e.Error is TimeoutRemoteModelException)
                        {
                            OnError(new ErrorMessageEventArgs(_translator["ERR_TIMEOUT"], true));
                        }
                        break;
                    case RemoteModel.Core.MainState.Disconnected:
                        // The error is first mapped to a description key, which is then
                        // translated.
                        OnError(new ErrorMessageEventArgs(_translator[RemoteModelExceptionToDescriptionConverter.GetDescription(e.Error)], true));
                        break;
                    case RemoteModel.Core.MainState.SettingLanguageText:
                        OnError(new ErrorMessageEventArgs(_translator["EC_EXM_FLT_LANGUAGE_FILE_INVALID"], true));
                        break;
                    case RemoteModel.Core.MainState.ReadingQuickQuery:
                        MainInformation = "";
                        if (e.Error is TimeoutRemoteModelException)
                        {
                            OnError(new ErrorMessageEventArgs(_translator["SM_ERR_DEVICE_NOT_FOUND"], true));
                        }
                        break;
                    case RemoteModel.Core.MainState.LatchingRelays:
                        break;
                    case RemoteModel.Core.MainState.SavingFunctionSettings:
                        MainInformation = "";
                        ProgressBarVisibility = false;
                        OnError(new ErrorMessageEventArgs(_translator["SM_ERR_SAVE_SETTINGS"], true));
                        break;
                    case RemoteModel.Core.MainState.RestoringFunctionSettings:
                        MainInformation = "";
                        ProgressBarVisibility = false;
                        OnError(new ErrorMessageEventArgs(_translator["SM_ERR_WRITINGSETTINGS"], true));
                        break;
                }
            }
        }

        private void UpdateDeviceInfo()
        {
            foreach (var infoView in FoundDevices)
            {
                // Only the entry whose address matches the current device is updated. Afterwards
                // FoundDevices is re-announced so the list shows the new text.
                if (_currentDevice != null && infoView.DeviceAddress == _currentDevice.Address)
                {
                    infoView.DeviceText = _currentDevice.Settings.DevInfo.DeviceText;
                }
            }
            OnPropertyChanged(() => FoundDevices);
        }

        /// <summary>
        /// This Method handles the changes in internal observable collection because of connectivity with foundDevices collection.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void DeviceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any repository change rebuilds the whole address list and refreshes the found list.
            UpdateDevicesList();
            OnPropertyChanged(() => FoundDevices);
        }

        /// <summary>
        /// Handles the connectionChanged event of the Commnader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RemoteModel.Communications.ConnectionEventArgs"/> instance containing the event data.</param>
        private void Commanager_ConnectedChanged(object sender, ConnectionEventArgs e)
        {
            if (_commanager.IsConnected)
            {
                // CreateAllDevicesList clears and returns the same _allDevices instance.
                // UpdateDevicesList then clears it again and fills it from the repository.
                _allDevices = CreateAllDevicesList();
                OnPropertyChanged(() => AllDevices);
                UpdateDevicesList();
                OnPropertyChanged(() => FoundDevices);
            }
            else
            {
                // On disconnect only the selection is cleared here. Repository cleanup happens in
                // _core_OperationFinished.
                SelectedDevice = null;
            }
            OnConnectionChanged(new ConnectionEventArgs());
        }
        #endregion
        #region Methods
        /// <summary>
        /// Updates the view depending of device's state.
        /// </summary>
        public void UpdateView()
        {
            // Each CanExecute depends on _currentDevice, the core state or open windows, so all of
            // them are re-queried. Language and About are left out because they always return
            // true.
            ResetCommand.RaiseCanExecuteChanged();
            IsolateCommand.RaiseCanExecuteChanged();
            DeisolateCommand.RaiseCanExecuteChanged();
            OpenBusViewerCommand.RaiseCanExecuteChanged();
            OpenCommunicationSettingsCommand.RaiseCanExecuteChanged();
            OpenEventLogCommand.RaiseCanExecuteChanged();
            OpenScanCommand.RaiseCanExecuteChanged();
            OpenHistogramCommand.RaiseCanExecuteChanged();
            OpenDeviceSettingsCommand.RaiseCanExecuteChanged();
            OpenChartRecordCommand.RaiseCanExecuteChanged();
            SaveFunctionSettingsCommand.RaiseCanExecuteChanged();
            RestoreFunctionSettingsCommand.RaiseCanExecuteChanged();
            ComboSelectionChangedCommand.RaiseCanExecuteChanged();
            OpenRelaysCommand.RaiseCanExecuteChanged();

            OnPropertyChanged(() => IsParent);
            OnPropertyChanged(() => MenuItemIsEnabled);
            OnPropertyChanged(() => MenuItemUpgradeIsEnabled);
            OnPropertyChanged(() => CommandsFileEnabled);
            OnPropertyChanged(() => ProgressBarVisibility);
        }

        /// <summary>
        /// Filters the found devices from device's information.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        private bool FilterFoundDevices(DeviceInfoView device)
        {
            return device.IsFound;
        }
        /// <summary>
        /// Updates the devices list.
        /// It makes changes in foundDevices observable collection in device holding their settings.
        /// </summary>
        private void UpdateDevicesList()
        {
            // Slots run over addresses 0 to 127 on Telrovex and 1 to 127 otherwise, in ascending
            // order. That gives 128 or 127 entries. For example, Telrovex with devices at 0 and 5
            // gives 128 entries, two of them found.
            _allDevices.Clear();
            bool isInList = false;
            int first;

            if (_commanager.DeviceConnectionType == DeviceConnection.Telrovex)
            {
                first = 0;
            }
            else
            {
                first = 1;
            }
            for (int i = first; i <= 127; i++)
            {
                // The first repository entry with a matching address wins, and later duplicates
                // are ignored.
                for (int j = 0; j < _repository.DeviceCollection.Count; j++)
                {
                    if (_repository.DeviceCollection[j].Address == i)
                    {
                        // The slot's address is taken from the device's DevInfo, not from the
                        // Address value that matched.
                        _allDevices.Add(CreateFoundDevice(j));
                        isInList = true;
                        break;
                    }
                }
                if (!isInList)
                {
                    // An address with no device gets a placeholder, so every address keeps its
                    // slot.
                    DeviceInfoView device = new DeviceInfoView();
                    device.DeviceAddress = (byte)i;
                    device.IsFound = false;
                    _allDevices.Add(device);
                }
                isInList = false;
            }

      
        }

        /// <summary>
        /// Creates the device.
        /// </summary>
        /// <param name="repositoryCollectionPosition">Position of the information in repository collection.</param>
        /// <returns></returns>
        private DeviceInfoView CreateFoundDevice(int repositoryCollectionPosition)
        {
            DeviceInfoView info = new DeviceInfoView();
            info.IsFound = true;
            info.DeviceAddress = _repository.DeviceCollection[repositoryCollectionPosition].Settings.DevInfo.DeviceAddress;
            info.DeviceText = _repository.DeviceCollection[repositoryCollectionPosition].Settings.DevInfo.DeviceText;
            info.DeviceType = _repository.DeviceCollection[repositoryCollectionPosition].Settings.DevInfo.DeviceType;
            info.FwVersion = _repository.DeviceCollection[repositoryCollectionPosition].Settings.DevInfo.FwVersion;
            // Parent 0 means no parent is recorded.
            if (_repository.DeviceCollection[repositoryCollectionPosition].Settings.DevInfo.Parent == 0)
            {
                // A ModuLaserCMD device has no parent itself, and its address is remembered for
                // the devices that follow.
                if (_repository.DeviceCollection[repositoryCollectionPosition].Settings.DevInfo.DeviceType == SenseNET.DeviceType.ModuLaserCMD)
                {
                    info.Parent = _translator["COMMON_NONE"];
                    _isCommandModuleFound = true;
                    _commandModuleAddress = info.DeviceAddress;
                }
                else if (_isCommandModuleFound)
                {
                    // The "000" format pads to three digits, so 7 shows as "007".
                    info.Parent = _commandModuleAddress.ToString("000");
                    _repository.DeviceCollection[repositoryCollectionPosition].Settings.DevInfo.Parent = (byte)_commandModuleAddress;
                }
                else
                {
                    info.Parent = _translator["COMMON_NONE"];
                }
            }
            else
            {
                info.Parent = _repository.DeviceCollection[repositoryCollectionPosition].Settings.DevInfo.Parent.ToString("000");
            }
            return info;
        }

        /// <summary>
        /// Creates list of all possible devices.
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<DeviceInfoView> CreateAllDevicesList()
        {
            _allDevices.Clear();
            // Only Telrovex connections get a slot for address 0.
            if (_commanager.DeviceConnectionType == DeviceConnection.Telrovex)
            {
                DeviceInfoView info = new DeviceInfoView();
                info.DeviceAddress = 0;
                info.IsFound = false;
                _allDevices.Add(info);
            }
            for (int i = 1; i <= 127; i++)
            {
                DeviceInfoView info = new DeviceInfoView();
                info.DeviceAddress = (byte)i;
                info.IsFound = false;
                _allDevices.Add(info);
            }
            return _allDevices;
        }

        public override void UpdateStrings()
        {
            // The status text was built from translated strings, so it is blanked rather than left
            // in the previous language.
            MainInformation = "";
        }
        #endregion
        #region Fields

        private bool _progressBarVisibility;
        bool _isCommandModuleFound;
        /// <summary>
        /// This is read only while _isCommandModuleFound is true. Both fields are reset on
        /// disconnect.
        /// </summary>
        int _commandModuleAddress;
        private IDeviceRepository _repository;
        private ICore _core;
        private IComManager _commanager;
        private string _mainInformation = "";
        private Device _currentDevice;
        private DeviceInfoView _selectedDevice;
        public ObservableCollection<DeviceInfoView> _allDevices;
        ViewModelLocator _locator;

        #endregion
    }
}
