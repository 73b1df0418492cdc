/*
 * Backs a settings window that edits one bus device at a time, either live through the core
 * (online) or from the repository's offline collection, which a .dfs file fills (offline). Picking
 * a device runs SetDevice. Online, SetDevice asks the core to read the device's settings, and the
 * core's OperationFinished event then clones them into _modifiedSettings. Each tab property
 * returns its section of that copy, cast to the device's settings class. The CanShow properties
 * choose which tabs appear from the device's runtime class, its DeviceType and the global SenseNET
 * protocol version. Actions that need the user's consent store their kind in _userRequest and
 * raise UserRequest, and the view answers through UserRequestResponse, which makes the core call.
 * Initialize or InitializeOffline must run first to hook the core events and reset state,
 * OnDispose unhooks them, and applying either writes _modifiedSettings to the device or saves
 * every offline device to a file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Win32;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Core;
using RemoteModel.Model;
using RemoteSW.Helpers;
using RemoteSW.Languages;
using SenseNET;
using CommandModuleSettings = RemoteModel.Model.CommandModuleSettings;
using DetectorSettings = RemoteModel.Model.DetectorSettings;
using DeviceActionsMultisenseDetector = RemoteModel.Model.DeviceActionsMultisenseDetector;
using DeviceActionsMultisenseDisplay = RemoteModel.Model.DeviceActionsMultisenseDisplay;
using DeviceActionsTelrovex = RemoteModel.Model.DeviceActionsTelrovex;
using DeviceBMS = RemoteModel.Model.DeviceBMS;
using DeviceBusSetupMultisenseCMD = RemoteModel.Model.DeviceBusSetupMultisenseCMD;
using DeviceBusSetupTelrovex = RemoteModel.Model.DeviceBusSetupTelrovex;
using DeviceDayNight = RemoteModel.Model.DeviceDayNight;
using DeviceEmail = RemoteModel.Model.DeviceEmail;
using DeviceFlow = RemoteModel.Model.DeviceFlow;
using DeviceFrontPanel = RemoteModel.Model.DeviceFrontPanel;
using DeviceInfoMultisense = RemoteModel.Model.DeviceInfoMultisense;
using DeviceInfoTelrovex = RemoteModel.Model.DeviceInfoTelrovex;
using DeviceInputOutput = RemoteModel.Model.DeviceInputOutput;
using DeviceLevels = RemoteModel.Model.DeviceLevels;
using DeviceLocalization = RemoteModel.Model.DeviceLocalization;
using DeviceMatrixScan = RemoteModel.Model.DeviceMatrixScan;
using DeviceMiscellaneousTelrovex = RemoteModel.Model.DeviceMiscellaneousTelrovex;
using DeviceMultisensePasswords = RemoteModel.Model.DeviceMultisensePasswords;
using DevicePower = RemoteModel.Model.DevicePower;
using DeviceReference = RemoteModel.Model.DeviceReference;
using DeviceScreenProps = RemoteModel.Model.DeviceScreenProps;
using DeviceSettings = RemoteModel.Model.DeviceSettings;
using DeviceTCPIP = RemoteModel.Model.DeviceTCPIP;
using DeviceTime = RemoteModel.Model.DeviceTime;
using MultisenseDetectorSettings = RemoteModel.Model.MultisenseDetectorSettings;
using MultisenseDisplaySettings = RemoteModel.Model.MultisenseDisplaySettings;
using TelrovexCommandModuleSettings = RemoteModel.Model.TelrovexCommandModuleSettings;
using TelrovexDetectorSettings = RemoteModel.Model.TelrovexDetectorSettings;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Builds on BaseViewModel for the translator, OnError, OnWindowAction and the OK and Cancel
    /// commands. It adds its own UserRequest event for the dialogs that must be confirmed before
    /// the core is called.
    /// </summary>
    public class DeviceSettingsViewModel : BaseViewModel
    {
        private enum SelectedDeviceType
        {
            Multisense,
            Telrovex,
        }

        private IDeviceRepository _repository;
        private ICore _core;
        private IComManager _commanager;
        /// <summary>
        /// Working copy of the current device's settings that all tab properties bind to. It is
        /// replaced by a fresh clone of the device's settings after a read, a network scan, each
        /// reception progress report, a password entry or an offline selection. Any edits made
        /// before the replacement are lost. It is null after a reset until the first clone, so
        /// every tab getter returns null until then.
        /// </summary>
        private DeviceSettings _modifiedSettings;
        /// <summary>
        /// Set only by Initialize (false) and InitializeOffline (true). It picks the repository
        /// collection, online or offline, that devices are looked up in. It also decides whether
        /// applying writes to the device or saves to a file.
        /// </summary>
        private bool _isOffline;
        private bool _changeFromView;

        /// <summary>
        /// The confirmation the view was last asked for. UserRequestResponse switches on this
        /// field, not on its own userRequest argument, so it must hold the matching request when
        /// the view answers.
        /// </summary>
        private SettingsUserRequest _userRequest = SettingsUserRequest.None;
        /// <summary>
        /// After a reset, the first real selection is applied without the pending-changes check,
        /// since no working copy exists yet to compare against.
        /// </summary>
        private bool _firstSelection = true;
        /// <summary>
        /// Start is the default choice. StartStopProgrammedIsolate tests this flag before the OFF
        /// flag.
        /// </summary>
        private bool _isProgrammedIsolateON = true;
        private decimal _fire2LevelCombined = 4;
        private bool _canDoOperation = true;

        public decimal Fire2LevelCombined
        {
            get
            {
                return _fire2LevelCombined;
            }
            set
            {
                SetProperty(ref _fire2LevelCombined, value);
            }
        }

        /// <summary>
        /// Returns false only when the current device's DeviceType is ModuLaserCMD. Any exception
        /// while reading it, such as no current device, gives true. SelectedDevice raises a change
        /// for this property after every assignment.
        /// </summary>
        public bool IsCommandModule
        {
            get
            {
                try
                {
                    return !(_currentDevice.Settings.DevInfo.DeviceType == DeviceType.ModuLaserCMD);
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Offline, the same button saves the settings to a file, so the label changes with
        /// _isOffline. UpdateStrings raises a change for it.
        /// </summary>
        public string ButtonApplyLabel
        {
            get
            {
                if (_isOffline)
                {
                    return _translator["COMMON_SAVE"];
                }
                else
                {
                    return _translator["OPERATION_ID_APPLY"];
                }
            }
        }

        public string ButtonRestoreLabel
        {
            get
            {
                return _translator["COMMON_RESTOREFUNTIONSETTINGS"];
            }
        }

        /// <summary>
        /// This and the state flags below are read straight from the core's state. UpdateView
        /// re-raises them each time the core reports a CurrentState change.
        /// </summary>
        public bool IsLoading
        {
            get { return _core.CurrentState == MainState.ReadingSettings; }
        }

        public bool IsApplying
        {
            get { return _core.CurrentState == MainState.WritingSettings || _core.CurrentState == MainState.StartingFactoryDefault; }
        }

        public bool CanSaveAll
        {
            // Reading this getter also clears the backing flag when save-all does not apply. After
            // that, SaveAll goes to StartWriteDeviceSettings as false for any device but an online
            // Telrovex detector. The clear does not raise a change notification.
            get
            {
                if ((_currentDevice is TelrovexDetector) && !_isOffline)
                {
                    return true;
                }
                else
                {
                    _saveAll = false;
                    return false;
                }
            }
        }

        private bool _saveAll;

        public bool SaveAll
        {
            get
            {
                return _saveAll;
            }
            set { SetProperty(ref _saveAll, value); }
        }

        public bool IsContentEnabled
        {
            get
            {
                return (_core.CurrentState != MainState.ReadingSettings &&
                    _core.CurrentState != MainState.WritingSettings &&
                    _core.CurrentState != MainState.StartingFactoryDefault);
            }
        }

        /// <summary>
        /// Same as IsContentEnabled, but the device combo is also locked while a network scan runs.
        /// </summary>
        public bool IsComboEnabled
        {
            get
            {
                return (_core.CurrentState != MainState.ReadingSettings &&
                    _core.CurrentState != MainState.WritingSettings &&
                     _core.CurrentState != MainState.StartingFactoryDefault &&
                      _core.CurrentState != MainState.NetworkScanning);
            }
        }

        private int _selectedTab;

        public int SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                SetProperty(ref _selectedTab, value);
            }
        }

        private bool _isFactoryDefaultBroadcast;

        public bool IsFactoryDefaultBroadcast
        {
            get
            {
                return _isFactoryDefaultBroadcast;
            }
            set
            {
                SetProperty(ref _isFactoryDefaultBroadcast, value);
            }
        }

        public bool IsProgrammedIsolateON
        {
            get
            {
                return _isProgrammedIsolateON;
            }
            set
            {
                SetProperty(ref _isProgrammedIsolateON, value);
            }
        }

        private bool _isProgrammedIsolateOFF;

        public bool IsProgrammedIsolateOFF
        {
            get
            {
                return _isProgrammedIsolateOFF;
            }
            set
            {
                SetProperty(ref _isProgrammedIsolateOFF, value);
            }
        }

        /// <summary>
        /// The core states in which this window may start a new operation: idle, or one of the
        /// listed background reads. OK, Cancel, network scan and factory default all depend on it.
        /// </summary>
        public bool CoreStateFree
        {
            get
            {
                return (_core.CurrentState == MainState.Idle
                    || _core.CurrentState == MainState.ReadingHistogram
                    || _core.CurrentState == MainState.ReadingShortPoll
                    || _core.CurrentState == MainState.ReadingChartLive);
            }
        }
        private bool _isNetworkFaultsVisible;

        public bool IsNetworkFaultsVisible
        {
            get
            {
                return _isNetworkFaultsVisible;
            }
            set
            {
                SetProperty(ref _isNetworkFaultsVisible, value);
            }
        }

        private byte _currentDeviceAddress;

        /// <summary>
        /// The setter loads the device from the online or offline collection, following _isOffline
        /// at the time of the call. It raises no change notification. Initialize and
        /// InitializeOffline reset both the address and the device, so the address has to be set
        /// again after them.
        /// </summary>
        public byte CurrentDeviceAddress
        {
            get
            {
                return _currentDeviceAddress;
            }

            set
            {

                _currentDeviceAddress = value;
                if (!_isOffline)
                {
                    _currentDevice = _repository.GetDevice(value);
                }
                else
                {
                    _currentDevice = _repository.GetOfflineDevice(value);
                }
            }
        }

        private ObservableCollection<string> _devicesList;

        public ObservableCollection<string> DevicesList
        {
            get
            {
                return _devicesList;
            }
            set
            {
                SetProperty(ref _devicesList, value);
            }
        }

        private int _selectedDevice;

        /// <summary>
        /// A value of -1 (the combo being cleared) is ignored, apart from the IsCommandModule
        /// notification at the end.
        /// </summary>
        public int SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                if (value != -1)
                {
                    if (_firstSelection == true)
                    {
                        _firstSelection = false;
                        // The address-to-index map exists only after
                        // CreateDevicesListAndSelectDevice has run. Without it, the index is
                        // stored but no device is loaded.
                        if (_devicesIndexes != null)
                        {
                            SetDevice(value);
                        }
                        SetProperty(ref _selectedDevice, value);
                    }
                    else
                    {
                        // A NullReferenceException from the pending check or from SetDevice is
                        // swallowed. Because SetProperty comes after SetDevice, the stored index
                        // then stays as it was.
                        try
                        {
                            //si se ha modificado settings previamente
                            if (_core.ArePendingSettingsChanges(_currentDevice, _modifiedSettings, _currentDevice.Settings))
                            {
                                // With pending edits, the new index is not stored yet. It travels
                                // in the request, and on confirmation UserRequestResponse sets
                                // _modifiedSettings to the repository device's own settings and
                                // assigns this property again with that index.
                                _userRequest = SettingsUserRequest.ChangeDevice;
                                OnUserRequest(new UserRequestEventArgs(_translator["DS_PENDING_CHANGES_CHANGE"], _userRequest, value));
                            }
                            else
                            {
                                if (_devicesIndexes != null)
                                {
                                    SetDevice(value);
                                }
                                SetProperty(ref _selectedDevice, value);
                            }
                        }
                        catch (NullReferenceException) { }
                    }
                }
                OnPropertyChanged(() => IsCommandModule);
            }
        }

        #region Multisense

        #region Multisense settings tabs

        /// <summary>
        /// Each CanShow property decides whether a tab appears, and its paired property returns the
        /// matching section of _modifiedSettings. Every such data getter returns null while no
        /// working copy exists, or when the device class does not match. It also returns null on
        /// any exception, such as a cast to the wrong settings class.
        /// </summary>
        public bool CanShowMultisenseDeviceDetails
        {
            get
            {
                return ((_currentDevice is MultisenseDetector)
                    || (_currentDevice is MultisenseDisplay));
            }
        }

        public bool CanShowMultisenseCMDDeviceDetails
        {
            get
            {
                // Needs a device object that is both a CommandModule and a MultisenseDisplay.
                return (_currentDevice is CommandModule && (_currentDevice is MultisenseDisplay));
            }
        }

        public DeviceInfoMultisense DeviceInfoMultisense
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDetector || _currentDevice is MultisenseDisplay)
                            return (DeviceInfoMultisense)_modifiedSettings.DevInfo;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowTelrovexDeviceDetails
        {
            get
            {
                return ((_currentDevice is TelrovexDetector) 
                    || (_currentDevice is TelrovexCommandModule) 
                    );
            }
        }

        public DeviceInfoTelrovex DeviceInfoTelrovex
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is TelrovexDetector || _currentDevice is TelrovexCommandModule)
                            return (DeviceInfoTelrovex)_modifiedSettings.DevInfo;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceInputsOutputs
        {
            get
            {
                return (_currentDevice is MultisenseDetector)
                    || (_currentDevice is MultisenseDisplay);
            }
        }

        /// <summary>
        /// Detector and display settings are separate classes, each with its own DevInputOutput, so
        /// the device class picks the cast.
        /// </summary>
        public DeviceInputOutput DeviceInputsOutputs
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDetector)
                            return ((MultisenseDetectorSettings)_modifiedSettings).DevInputOutput;
                        else if (_currentDevice is MultisenseDisplay)
                            return ((MultisenseDisplaySettings)_modifiedSettings).DevInputOutput;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        #endregion

        #region Multisense actions

        /// <summary>
        /// The &amp;&amp; stops after the class test, so DevInfo is read only for Telrovex devices.
        /// StratosNano is excluded even though it is a Telrovex class.
        /// </summary>
        public bool CanShowTelrovexActions
        {
            get
            {
                return (((_currentDevice is TelrovexDetector) || (_currentDevice is TelrovexCommandModule) ) &&
                    (_currentDevice.Settings.DevInfo.DeviceType != DeviceType.StratosNano));
            }
        }

        public DeviceActionsTelrovex DeviceActionsTelrovex
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is TelrovexDetector || _currentDevice is TelrovexCommandModule)
                            return (DeviceActionsTelrovex)_modifiedSettings.DevActions;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }


        public bool CanShowMultisenseDisplayActions
        {
            get
            {
                return (_currentDevice is MultisenseDisplay);
            }
        }

        public DeviceActionsMultisenseDisplay DeviceActionsMultisenseDisplay
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDisplay)
                            return (DeviceActionsMultisenseDisplay)_modifiedSettings.DevActions;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowMultisenseDetectorActions
        {
            get
            {
                return _currentDevice is MultisenseDetector;
            }
        }

        public DeviceActionsMultisenseDetector DeviceActionsMultisenseDetector
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDetector)
                            return (DeviceActionsMultisenseDetector)_modifiedSettings.DevActions;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        #endregion

        #region Multisense install
        public bool CanShowDeviceBMS
        {
            get
            {
                // The protocol version is a static, global value, so this test applies the same
                // way to every device shown in the window. BMS needs a Multisense display whose
                // DeviceType is ModuLaserCMD on protocol 350 or 351.
                return ((_currentDevice is MultisenseDisplay) && _currentDevice.Settings.DevInfo.DeviceType == DeviceType.ModuLaserCMD && (SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version350 || SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version351));
            }
        }

        public DeviceBMS DeviceBMS
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDisplay)
                            return ((MultisenseDisplaySettings)_modifiedSettings).DevBMS;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceBusSetupTelrovex
        {
            get
            {
                return _currentDevice is TelrovexCommandModule;
            }
        }

        public DeviceBusSetupTelrovex DeviceBusSetupTelrovex
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is TelrovexCommandModule)
                            return (DeviceBusSetupTelrovex)((TelrovexCommandModuleSettings)_modifiedSettings).DevBusSetup;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceBusSetupMultisense
        {
            get
            {
                return _currentDevice is MultisenseDisplay;
            }
        }

        public DeviceBusSetupMultisenseCMD DeviceBusSetupMultisense
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDisplay)
                            return (DeviceBusSetupMultisenseCMD)((MultisenseDisplaySettings)_modifiedSettings).DevBusSetup;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Hidden offline and for Multisense detectors. The DeviceTime getter below has no class
        /// test and returns DevTime for any device with a working copy.
        /// </summary>
        public bool CanShowDeviceTime
        {
            get
            {
                return !((_currentDevice is MultisenseDetector) || _isOffline);
            }
        }

        public DeviceTime DeviceTime
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        return _modifiedSettings.DevTime;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceEmail
        {
            get
            {
                return ((_currentDevice is MultisenseDisplay) && (SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version350 || SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version351));
            }
        }

        public DeviceEmail DeviceEmail
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDisplay)
                            return ((MultisenseDisplaySettings)_modifiedSettings).DevEmail;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceTCPIP
        {
            get
            {
                return ((_currentDevice is MultisenseDisplay) && (SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version350 || SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version351));
            }
        }

        public DeviceTCPIP DeviceTCPIP
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDisplay)
                            return ((MultisenseDisplaySettings)_modifiedSettings).DevTCPIP;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceMatrixScan
        {
            get
            {
                return ((_currentDevice is MultisenseDisplay) && (SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version350 || SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version351));
            }
        }

        public DeviceMatrixScan DeviceMatrixScan
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDisplay)
                            return ((MultisenseDisplaySettings)_modifiedSettings).DevMatrixScan;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceFlow
        {
            get
            {
                // CanShowDeviceFlow and CanShowDeviceFlow350 split detectors by protocol version,
                // so at most one of the two flow tabs shows. Both tabs bind to the same DeviceFlow
                // section.
                return (SenseNETProtocol.SenseNETProtocolVersion != SenseNETVersion.Version350
                    && SenseNETProtocol.SenseNETProtocolVersion != SenseNETVersion.Version351
                    && (_currentDevice is Detector)); 
            }
        }

        public bool CanShowDeviceFlow350
        {
            get
            {
                return ((SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version350 || SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version351)
                    && (_currentDevice is Detector));
            }
        }

        public DeviceFlow DeviceFlow
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is Detector)
                            return ((DetectorSettings)_modifiedSettings).DevFlow;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceDayNight
        {
            get
            {
                // Any Detector except the StratosNano type. DeviceDayNight itself returns the
                // section for every Detector.
                return (_currentDevice is Detector) && !(_currentDevice.Settings.DevInfo.DeviceType == DeviceType.StratosNano);
            }
        }

        public DeviceDayNight DeviceDayNight
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is Detector)
                            return ((DetectorSettings)_modifiedSettings).DevDayNight;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// UpdateTabsControl writes the backing field directly from the device's day/night times.
        /// UpdateTabsContent then raises the change so the view reads the new value.
        /// </summary>
        private bool _dayNightIsChecked;

        public bool DayNightIsChecked
        {

            get
            {
                return _dayNightIsChecked;
            }
            set
            {
                SetProperty(ref _dayNightIsChecked, value);
            }
        }

        /// <summary>
        /// Reads _currentDevice.Settings.DevInfo without a guard, so a current device with settings
        /// must be present when the view reads it. Only ModuLaserMIN hides the screen properties.
        /// </summary>
        public bool ScreenPropsVisibility
        {
            get
            {
                if (_currentDevice.Settings.DevInfo.DeviceType == DeviceType.ModuLaserMIN)
                    return false;
                else
                    return true;
            }
        }

        public bool CanShowDeviceControlPanel
        {
            get
            {
                return (_currentDevice is MultisenseDisplay);
            }
        }

        public DeviceScreenProps DeviceScreenProps
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDisplay)
                            return ((MultisenseDisplaySettings)_modifiedSettings).DevScreenProps;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public DeviceLocalization DeviceLocalization
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDisplay)
                            return ((MultisenseDisplaySettings)_modifiedSettings).DevLocalization;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceReferencing
        {
            get
            {
                // Referencing needs a Detector that is neither StratosNano nor StratosMicra10, on
                // protocol 350 or 351.
                return (_currentDevice is Detector) && (_currentDevice.Settings.DevInfo.DeviceType != DeviceType.StratosNano) && (_currentDevice.Settings.DevInfo.DeviceType != DeviceType.StratosMicra10) && (SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version350 || SenseNETProtocol.SenseNETProtocolVersion == SenseNETVersion.Version351);
            }
        }

        public DeviceReference DeviceReferencing
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is Detector)
                            return ((DetectorSettings)_modifiedSettings).DevReference;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceMultisensePasswords
        {
            get
            {
                return (_currentDevice is MultisenseDisplay);
            }
        }

        public DeviceMultisensePasswords DeviceMultisensePasswords
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is MultisenseDisplay)
                            return (DeviceMultisensePasswords)((MultisenseDisplaySettings)_modifiedSettings).DevPasswords;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceMiscellaneousDisplay
        {
            get
            {
                return ((_currentDevice is MultisenseDisplay));
            }
        }

        public bool CanShowDeviceMiscellaneous
        {
            get
            {
                return ((_currentDevice is Detector));
            }
        }

        public DeviceMiscellaneous DeviceMiscellaneous
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is Detector)
                            return ((DetectorSettings)_modifiedSettings).DevMiscellaneous;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDeviceFrontPanel
        {
            get
            {
                // Shown for Hssd2Detector objects and Telrovex command modules, never for
                // StratosNano. OpenDeviceSettingsFile creates Hssd2Detector objects only for the
                // StratosHSSD2 type.
                return (
                (_currentDevice is Hssd2Detector)
                  || (_currentDevice is TelrovexCommandModule) 
                )
                    && !(_currentDevice.Settings.DevInfo.DeviceType == DeviceType.StratosNano);
            }
        }

        public DeviceFrontPanel DeviceFrontPanel
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        // The Hssd2Detector test comes before the command module test and reads
                        // the front panel from Telrovex detector settings.
                        if (_currentDevice is Hssd2Detector)
                            return ((TelrovexDetectorSettings)_modifiedSettings).DevFrontPanel;
                        else if (_currentDevice is TelrovexCommandModule)
                            return ((TelrovexCommandModuleSettings)_modifiedSettings).DevFrontPanel;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool CanShowDevicePower
        {
            get
            {
                // Any Telrovex detector or command module except the StratosNano type.
                return (
                (_currentDevice is TelrovexDetector)
                  || (_currentDevice is TelrovexCommandModule)
                )
                  && !(_currentDevice.Settings.DevInfo.DeviceType == DeviceType.StratosNano);
            }
        }

        public DevicePower DevicePower
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is TelrovexDetector)
                        {
                            return ((TelrovexDetectorSettings)_modifiedSettings).DevPower;
                        }
                        else if (_currentDevice is TelrovexCommandModule)
                        {
                            return ((TelrovexCommandModuleSettings)_modifiedSettings).DevPower;
                        }
                    }
                }
                catch (Exception)
                {
                }
                return null;
            }
        }

        public bool CanShowDeviceLevels
        {
            get
            {
                return (_currentDevice is Detector);
            }
        }

        public DeviceLevels DeviceLevels
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is Detector)
                            return ((DetectorSettings)_modifiedSettings).DevLevels;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public int MaxScanProgress
        {
            get
            {
                // Telrovex command modules are checked first, so they get 16 whatever their
                // DeviceType. ModuLaserCMD gets 127, and everything else 1.
                if (_currentDevice is TelrovexCommandModule)
                    return 16;
                else if (_currentDevice.Settings.DevInfo.DeviceType == DeviceType.ModuLaserCMD)
                    return 127;
                else
                    return 1;
            }
        }

        public bool CanShowDeviceBusSetup
        {
            get
            {
                return (_currentDevice is CommandModule);
            }
        }

        /// <summary>
        /// Returned for any CommandModule, read through CommandModuleSettings. UpdateClusterScan
        /// reads this property to set IsClusterScanEnable, and it does nothing when the result is
        /// null.
        /// </summary>
        public DeviceBusSetup DeviceBusSetup
        {
            get
            {
                try
                {
                    if (_modifiedSettings != null)
                    {
                        if (_currentDevice is CommandModule)
                            return ((CommandModuleSettings)_modifiedSettings).DevBusSetup;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public bool IsNetworkScanning
        {
            get
            {
                return _core.CurrentState == MainState.NetworkScanning;
            }
        }

        /// <summary>
        /// True only for Telrovex command modules, whatever their DeviceType.
        /// </summary>
        public bool IsModulaser
        {
            get
            {
                if (_currentDevice is TelrovexCommandModule)
                    return true;
                else
                    return false;
            }
        }

        #endregion

        #endregion

        #region Multisense commands

        /// <summary>
        /// Each command below is paired with a can-execute test. None of the Do methods calls the
        /// core directly: each records the request in _userRequest and raises UserRequest with a
        /// translated message. UserRequestResponse makes the core call once the user agrees.
        /// </summary>
        public DelegateCommand PipeCalibrationCommand { get; private set; }

        protected bool CanDoPipeCalibration()
        {
            // Pipe calibration is offered only for an online Multisense detector while
            // CanDoOperation is set.
            if (_currentDevice is MultisenseDetector)
            {
                if (_isOffline == false)
                {
                    if (CanDoOperation)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected void DoPipeCalibration()
        {
            _userRequest = SettingsUserRequest.StartPipeCalibration;
            OnUserRequest(new UserRequestEventArgs(_translator["DS_PIPE_CALIBRATION"],
                                                   SettingsUserRequest.StartPipeCalibration, null));
        }

        public DelegateCommand RestoreButtonCommand { get; private set; }

        /// <summary>
        /// Lets the user pick a .dfs file and hands it to the core together with the password
        /// stored on the Telrovex device object. An InvalidOperationException from the core is
        /// shown by using its message as a translation key.
        /// </summary>
        protected void DoRestore()
        {
            try
            {
                var openFileDialog = new OpenFileDialog
                {
                    Filter = _translator["SAVE_SETTINGS"] + " (*.dfs)|*.dfs"
                };

                var result = openFileDialog.ShowDialog();

                if (result == true)
                {
                    if (_currentDevice is TelrovexDetector)
                    {
                        _core.StartRestoreFunctionSettings(openFileDialog.FileName,
                            ((TelrovexDetector)_currentDevice).Password);
                    }
                    else if (_currentDevice is TelrovexCommandModule)
                    {
                        _core.StartRestoreFunctionSettings(openFileDialog.FileName,
                            ((TelrovexCommandModule)_currentDevice).Password);
                    }
                    else
                    {
                        // Devices other than Telrovex ones pass -1 as the password.
                        _core.StartRestoreFunctionSettings(openFileDialog.FileName, -1);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                OnError(new ErrorMessageEventArgs(_translator[e.Message]));
            }
        }

        /// <summary>
        /// No device class test, so restore is offered for any online device while CanDoOperation
        /// is set.
        /// </summary>
        protected bool CanDoRestore()
        {
            if (!_isOffline && CanDoOperation)
                return true;
            return false;
        }


        public DelegateCommand FastLearnCommand { get; private set; }

        protected void DoFastLearn()
        {
            _userRequest = SettingsUserRequest.StartFastLearn;
            OnUserRequest(new UserRequestEventArgs(_translator["DS_FASTLEARN_START"], SettingsUserRequest.StartFastLearn, null));
        }

        protected bool CanDoFastLearn()
        {
            // Fast learn is offered only for an online Multisense detector while CanDoOperation is
            // set.
            if (_currentDevice is MultisenseDetector)
            {
                if (!_isOffline && CanDoOperation)
                    return true;
            }
            return false;
        }

        public DelegateCommand ProgrammedIsolateCommand { get; private set; }

        /// <summary>
        /// ON wins when both flags are set. When neither is set, _userRequest still becomes
        /// ProgrammedIsolate but no dialog is raised. On confirmation, UserRequestResponse passes
        /// IsProgrammedIsolateON to the core.
        /// </summary>
        protected void StartStopProgrammedIsolate()
        {
            _userRequest = SettingsUserRequest.ProgrammedIsolate;
            if (_isProgrammedIsolateON)
            {
                OnUserRequest(new UserRequestEventArgs(_translator["DS_PROGISOLATE_START"], SettingsUserRequest.ProgrammedIsolate, null));
            }
            else
            {
                if (_isProgrammedIsolateOFF)
                {
                    OnUserRequest(new UserRequestEventArgs(_translator["DS_PROGISOLATE_STOP"], SettingsUserRequest.ProgrammedIsolate, null));
                }
            }
        }

        protected bool CanStartStopProgrammedIsolate()
        {
            // Unlike the other commands, this test does not look at CoreStateFree or
            // CanDoOperation, and the CanDoOperation setter does not re-evaluate it.
            return ((_currentDevice is MultisenseDisplay) && _isOffline == false);
        }

        public DelegateCommand NetworkScanCommand { get; private set; }

        protected void DoNetworkScan()
        {
            _userRequest = SettingsUserRequest.StartNetworkScan;
            // A full bus scan message is shown for ModuLaserCMD devices and Telrovex command
            // modules. Every other device gets the cluster refresh message.
            if (_currentDevice.Settings.DevInfo.DeviceType == DeviceType.ModuLaserCMD || _currentDevice is TelrovexCommandModule)
                OnUserRequest(new UserRequestEventArgs(_translator["DS_SCANNING_MSG"], SettingsUserRequest.StartNetworkScan, null));
            else
                OnUserRequest(new UserRequestEventArgs(_translator["DS_REFRESH_CLUSTER_MSG"], SettingsUserRequest.StartNetworkScan, null));
        }

        protected bool CanDoNetworkScan()
        {
            // Needs a free core state, online mode and CanDoOperation. The device class does not
            // matter here; DoNetworkScan only changes the message.
            if (CoreStateFree && _isOffline == false && CanDoOperation)
            {
                return true;
            }
            return false;
        }

        public DelegateCommand FactoryDefaultCommand { get; private set; }

        protected void DoFactoryDefault()
        {
            _userRequest = SettingsUserRequest.ApplyFactoryDefault;
            OnUserRequest(new UserRequestEventArgs(_translator["DS_FACTORY_MSG"], SettingsUserRequest.ApplyFactoryDefault, null));
        }

        protected bool CanDoFactoryDefault()
        {
            // Factory default has the same gate as network scan.
            return (CoreStateFree && _isOffline == false && CanDoOperation);
        }
        #endregion

        public DeviceSettingsViewModel(ICore core, IComManager commanager, IDeviceRepository repository, byte deviceAddress, ITranslator translator)
            : base(translator)
        {
            // The core, com manager and repository are stored before the address is set, because
            // the address setter reads the repository. Core events are not hooked here; Initialize
            // or InitializeOffline does that.
            _core = core;
            _repository = repository;
            _commanager = commanager;
            // _isOffline still has its default of false here, so the constructor always resolves
            // the address from the online collection.
            CurrentDeviceAddress = deviceAddress;

            //Comandos
            PipeCalibrationCommand = new DelegateCommand(DoPipeCalibration, CanDoPipeCalibration);
            // Commands are created after the address is set. Their can-execute tests read
            // _currentDevice and the flags, and they are re-evaluated through UpdateCommands or
            // the CanDoOperation setter.
            FastLearnCommand = new DelegateCommand(DoFastLearn, CanDoFastLearn);
            NetworkScanCommand = new DelegateCommand(DoNetworkScan, CanDoNetworkScan);
            FactoryDefaultCommand = new DelegateCommand(DoFactoryDefault, CanDoFactoryDefault);
            ProgrammedIsolateCommand = new DelegateCommand(StartStopProgrammedIsolate, CanStartStopProgrammedIsolate);
            RestoreButtonCommand = new DelegateCommand(DoRestore, CanDoRestore);
        }

        /// <summary>
        /// Unhooks both core events and drops the device reference, so later core notifications no
        /// longer reach this window.
        /// </summary>
        public void OnDispose()
        {
            if (_core != null)
            {
                _core.PropertyChanged -= _core_PropertyChanged;
                _core.OperationFinished -= _core_OperationFinished;
            }
            _currentDevice = null;
        }
        public override void Initialize()
        {
            if (_core != null)
            {
                // Unhooking before hooking keeps repeated calls from attaching the handlers twice,
                // which would run UpdateView and the finish handling twice for each event.
                _core.PropertyChanged -= _core_PropertyChanged;
                _core.OperationFinished -= _core_OperationFinished;
                _core.PropertyChanged += _core_PropertyChanged;
                _core.OperationFinished += _core_OperationFinished;
            }

            // ResetAllValues already clears the device and save-all flag. The assignments after it
            // also fix online mode before the base initialization runs.
            ResetAllValues();
            _currentDevice = null;
            _isOffline = false;
            _saveAll = false;

            base.Initialize();
        }

        /// <summary>
        /// Same as Initialize, but puts the window in offline mode. OpenDeviceSettingsFile calls it
        /// before it loads a file.
        /// </summary>
        public void InitializeOffline()
        {
            if (_core != null)
            {
                _core.PropertyChanged -= _core_PropertyChanged;
                _core.OperationFinished -= _core_OperationFinished;
                _core.PropertyChanged += _core_PropertyChanged;
                _core.OperationFinished += _core_OperationFinished;
            }

            ResetAllValues();
            _currentDevice = null;
            _isOffline = true;
            _saveAll = false;

            base.Initialize();
        }

        /// <summary>
        /// Writes backing fields directly, so no change notifications are raised. With
        /// _selectedDevice at -1 and _firstSelection true, the next selection loads a device
        /// without the pending-changes check. A null _devicesIndexes makes SelectedDevice skip
        /// SetDevice until the list is rebuilt.
        /// </summary>
        private void ResetAllValues()
        {
            _firstSelection = true;
            _devicesList = null;
            _currentDevice = null;
            _currentDeviceAddress = 0;
            _devicesIndexes = null;
            _isFactoryDefaultBroadcast = false;
            _selectedDevice = -1;
            _selectedTab = -1;
            _userRequest = SettingsUserRequest.None;
            _modifiedSettings = null;
            _saveAll = false;
            _dayNightIsChecked = false;
            _changeFromView = false;
        }

        void _core_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every core state change refreshes the busy flags, tab visibility, command states and
            // the cluster scan setting.
            if (e.PropertyName == "CurrentState")
            {
                UpdateView();
            }

            // Each reception progress report replaces the working copy with a new clone of the
            // device's settings, then refreshes the bus setup tab. Unsaved edits are discarded,
            // and a current device is required.
            if (e.PropertyName == "ReceptionProgress")
            {
                _modifiedSettings = (DeviceSettings)_currentDevice.Settings.Clone();
                OnPropertyChanged(() => DeviceBusSetup);
            }
        }

        void _core_OperationFinished(object sender, OperationFinishedEventArgs e)
        {
            switch (e.Operation)
            {
                case MainState.ReadingSettings:

                    // A failed read shows a timeout message and closes the window.
                    if (e.Error != null)
                    {
                        OnError(new ErrorMessageEventArgs(_translator["ERR_TIMEOUT"]));
                        OnWindowAction(new WindowActionEventArgs(WindowAction.Close, RemoteWindowType.DeviceSettings, true));
                    }
                    else
                    {
                        var accessGranted = true;
                        // The password is checked only for Telrovex devices on a Telrovex
                        // connection that are not StratosNano. CheckTelrovexPassword returns true
                        // when access is refused, hence the negation. When refused, no working
                        // copy is made; the tabs stay empty until the password dialog is answered.
                        if (_currentDevice is TelrovexCommandModule || _currentDevice is TelrovexDetector)
                        {
                            if (_core.ConnectionInfo.DeviceConnection == DeviceConnection.Telrovex
                                && (_currentDevice.Settings.DevInfo.DeviceType != DeviceType.StratosNano))
                            {
                                accessGranted = !CheckTelrovexPassword();
                            }
                        }
                        if (accessGranted)
                        {
                            _modifiedSettings = (DeviceSettings)_currentDevice.Settings.Clone();
                            UpdateTabsContent();
                        }
                    }
                    break;
                case MainState.WritingSettings:
                    // After a write the window closes in every case. A failure gives a timeout
                    // message. Rejected parameters are listed by their ProgrammableParameters
                    // names: two ids A and B give " [A] :  [B] : " between the two translated
                    // strings.
                    if (e.Error != null)
                    {
                        OnError(new ErrorMessageEventArgs(_translator["ERR_TIMEOUT"]));
                    }
                    else
                    {
                        if (e.ErrorId != null)
                        {
                            var id = "";
                            foreach (var item in e.ErrorId)
                            {
                                id += " ["+ ((ProgrammableParameters)item).ToString() + "] : ";
                            }
                            OnError(new ErrorMessageEventArgs(_translator["DS_PARAM_ID"] + id + _translator["DS_NOT_APPLY"]));
                        }
                    }
                    OnWindowAction(new WindowActionEventArgs(WindowAction.Close, RemoteWindowType.DeviceSettings, true));
                    break;
                case MainState.StartingFactoryDefault:
                    OnWindowAction(new WindowActionEventArgs(WindowAction.Close, RemoteWindowType.DeviceSettings, true));
                    break;
                case MainState.NetworkScanning:
                    // The working copy is cloned again so the bus setup tab shows the scan result.
                    // Any unsaved edits are lost. The three notifications are raised before the
                    // error or finished message is shown.
                    _modifiedSettings = (DeviceSettings)_currentDevice.Settings.Clone();
                    OnPropertyChanged(() => DeviceBusSetup);
                    OnPropertyChanged(() => IsNetworkScanning);
                    OnPropertyChanged(() => IsModulaser);
                    if (e.Error != null)
                    {
                        OnError(new ErrorMessageEventArgs(_translator["SM_ERR_BUSSCAN"]));
                    }
                    else
                    {
                        // Stored so that confirming the "scan finished" message closes the window
                        // in UserRequestResponse.
                        _userRequest = SettingsUserRequest.NetworkScanFinished;
                        OnUserRequest(new UserRequestEventArgs(_translator["DS_SCAN_FINISHED"], SettingsUserRequest.NetworkScanFinished, null));
                    }
                    break;
                // Any connection change closes the window.
                case MainState.Disconnected:
                case MainState.Connecting:
                case MainState.Disconnecting:
                    OnWindowAction(new WindowActionEventArgs(WindowAction.Close, RemoteWindowType.DeviceSettings, true));
                    break;
                case MainState.SettingsRelays:
                case MainState.ReadingQuickQuery:
                case MainState.StartingPipeCalibration:
                case MainState.StartingFastLearn:
                case MainState.StartingStopingProgrammedIsolate:
                    break;
            }
        }

        /// <summary>
        /// Also rebuilds the device list with the translated prefix. Building the list selects the
        /// current device again, which on the first call after a reset loads it through SetDevice.
        /// </summary>
        public override void UpdateStrings()
        {
            OnPropertyChanged(() => ButtonApplyLabel);

            if (!_isOffline)
            {
                DevicesList = CreateDevicesListAndSelectDevice(_repository.DeviceCollection);
            }
            else
            {
                DevicesList = CreateDevicesListAndSelectDevice(_repository.OfflineDeviceCollection);
            }
        }

        private Dictionary<int, int> _devicesIndexes;
        private Device _currentDevice;

        /// <summary>
        /// Lists the devices in collection order and maps each address to its list index. Devices
        /// at addresses 5 and 12 give entries ending "005" and "012", the map {5:0, 12:1}, and
        /// SelectedDevice 1 when the current address is 12. A repeated address makes Dictionary.Add
        /// throw, and a current address that is not in the collection throws KeyNotFoundException.
        /// </summary>
        private ObservableCollection<string> CreateDevicesListAndSelectDevice(ObservableCollection<Device> deviceCollection)
        {
            var devicesList = new ObservableCollection<string>();
            _devicesIndexes = new Dictionary<int, int>();
            // With no current device the result is an empty list and an empty map, not null. A
            // later selection then runs SetDevice, where FirstOrDefault yields key 0 for any
            // index.
            if (_repository != null && _currentDevice != null)
            {
                var i = 0;

                foreach (var device in deviceCollection)
                {
                    devicesList.Add(_translator["COMMON_DEVICE"] + " " + device.Address.ToString("000"));
                    _devicesIndexes.Add(device.Address, i);
                    i++;
                }
                SelectedDevice = _devicesIndexes[_currentDevice.Address];
            }
            return devicesList;
        }

        private void UpdateView()
        {
            // CanSaveAll comes first. Its getter may clear _saveAll when save-all does not apply,
            // before the view reads SaveAll again.
            OnPropertyChanged(() => CanSaveAll);
            OnPropertyChanged(() => IsLoading);
            OnPropertyChanged(() => IsApplying);
            OnPropertyChanged(() => IsContentEnabled);
            OnPropertyChanged(() => IsComboEnabled);
            UpdateTabsControl();
            UpdateCommands();

            // Runs last, after the tab and command refreshes, and changes only the bus setup
            // object.
            UpdateClusterScan();

            
        }

        /// <summary>
        /// Re-raises every data property so that the bindings read the newly replaced
        /// _modifiedSettings. It must follow every assignment of the working copy.
        /// </summary>
        private void UpdateTabsContent()
        {
            #region Contenido de las pestañas

            OnPropertyChanged(() => DeviceInfoMultisense);
            OnPropertyChanged(() => DeviceInfoTelrovex);
            OnPropertyChanged(() => DeviceInputsOutputs);
            OnPropertyChanged(() => DeviceActionsTelrovex);
            OnPropertyChanged(() => DeviceActionsMultisenseDisplay);
            OnPropertyChanged(() => DeviceActionsMultisenseDetector);
            OnPropertyChanged(() => DeviceBMS);
            OnPropertyChanged(() => DeviceTime);
            OnPropertyChanged(() => DeviceBusSetupTelrovex);
            OnPropertyChanged(() => DeviceBusSetupMultisense);
            OnPropertyChanged(() => DeviceMatrixScan);
            OnPropertyChanged(() => DeviceEmail);
            OnPropertyChanged(() => DeviceTCPIP);
            OnPropertyChanged(() => DeviceFlow);
            OnPropertyChanged(() => DeviceScreenProps);
            OnPropertyChanged(() => DeviceLocalization);
            OnPropertyChanged(() => DeviceDayNight);
            OnPropertyChanged(() => DayNightIsChecked);
            OnPropertyChanged(() => DeviceReferencing);
            OnPropertyChanged(() => DeviceMultisensePasswords);
            OnPropertyChanged(() => DeviceMiscellaneous);
            OnPropertyChanged(() => DeviceFrontPanel);
            OnPropertyChanged(() => DevicePower);
            OnPropertyChanged(() => DeviceLevels);
            OnPropertyChanged(() => DeviceBusSetup);
            OnPropertyChanged(() => IsNetworkScanning);
            OnPropertyChanged(() => IsModulaser);
            #endregion
        }

        /// <summary>
        /// Raises every visibility flag, then derives the day/night check and the network fault
        /// flag from the device's stored settings, not the working copy.
        /// </summary>
        private void UpdateTabsControl()
        {
            #region Comprueba las pestañas que se muestran dependiendo del dispositivo


            OnPropertyChanged(() => CanShowTelrovexDeviceDetails);
            OnPropertyChanged(() => CanShowDeviceInputsOutputs);
            OnPropertyChanged(() => CanShowMultisenseDeviceDetails);
            OnPropertyChanged(() => CanShowMultisenseDisplayActions);
            OnPropertyChanged(() => CanShowMultisenseDetectorActions);
            OnPropertyChanged(() => CanShowTelrovexActions);
            OnPropertyChanged(() => CanShowDeviceBMS);
            OnPropertyChanged(() => CanShowDeviceTime);
            OnPropertyChanged(() => CanShowDeviceBusSetupTelrovex);
            OnPropertyChanged(() => CanShowDeviceBusSetupMultisense);
            OnPropertyChanged(() => CanShowDeviceMatrixScan);
            OnPropertyChanged(() => CanShowDeviceEmail);
            OnPropertyChanged(() => CanShowDeviceTCPIP);
            OnPropertyChanged(() => CanShowDeviceFlow);
            OnPropertyChanged(() => CanShowDeviceFlow350);


            OnPropertyChanged(() => CanShowDeviceControlPanel);
            OnPropertyChanged(() => CanShowDeviceDayNight);
            OnPropertyChanged(() => CanShowDeviceReferencing);
            OnPropertyChanged(() => CanShowDeviceMultisensePasswords);
            OnPropertyChanged(() => CanShowDeviceMiscellaneous);
            OnPropertyChanged(() => CanShowDeviceFrontPanel);
            OnPropertyChanged(() => CanShowDevicePower);
            OnPropertyChanged(() => CanShowDeviceLevels);
            OnPropertyChanged(() => CanShowDeviceMiscellaneousDisplay);
            OnPropertyChanged(() => CanShowDeviceBusSetup);
            try
            {
                #region Rellena la hora check de noche y dia
                if (_currentDevice is TelrovexDetector)
                {
                    var device = (TelrovexDetector)_currentDevice;
                    if (device.Settings is TelrovexDetectorSettings)
                    {
                        var settings = (TelrovexDetectorSettings)device.Settings;
                        if (settings.DevDayNight != null)
                            _dayNightIsChecked = settings.DevDayNight.DayStart == settings.DevDayNight.NightStart;
                    }
                }
                else if (_currentDevice is MultisenseDetector)
                {
                    var device = (MultisenseDetector)_currentDevice;
                    if (device.Settings is MultisenseDetectorSettings)
                    {
                        var settings = (MultisenseDetectorSettings)device.Settings;
                        if (settings.DevDayNight != null)
                            _dayNightIsChecked = settings.DevDayNight.DayStart == settings.DevDayNight.NightStart;
                    }
                }

                #endregion
                #region Check de las network faults en Imperial
                // Network faults show only for Telrovex detectors in imperial units, and never for
                // StratosMicra10.
                if ((_currentDevice is TelrovexDetector) && UnitsConverter.IsImperialUnits && (_currentDevice.Settings.DevInfo.DeviceType != DeviceType.StratosMicra10))
                {
                    IsNetworkFaultsVisible = true;
                }
                else
                {
                    IsNetworkFaultsVisible = false;
                }
                #endregion
            }
            catch
            {
            }
            #endregion
        }

        private void UpdateCommands()
        {
            // OK and Cancel come from the base class and depend on the core state too, so they are
            // re-evaluated with the window's own commands.
            OKButtonCommand.RaiseCanExecuteChanged();
            CancelButtonCommand.RaiseCanExecuteChanged();
            PipeCalibrationCommand.RaiseCanExecuteChanged();
            FastLearnCommand.RaiseCanExecuteChanged();
            NetworkScanCommand.RaiseCanExecuteChanged();
            FactoryDefaultCommand.RaiseCanExecuteChanged();
            RestoreButtonCommand.RaiseCanExecuteChanged();
            ProgrammedIsolateCommand.RaiseCanExecuteChanged();
        }

        public event EventHandler<UserRequestEventArgs> UserRequest;

        /// <summary>
        /// Raises nothing when no handler is attached. The dialog then never appears, and
        /// _userRequest keeps the kind that was just stored.
        /// </summary>
        protected void OnUserRequest(UserRequestEventArgs args)
        {
            if (UserRequest != null)
                UserRequest(this, args);
        }

        /// <summary>
        /// OK does no work in this view model; applying goes through DoApply.
        /// </summary>
        public override void DoOK()
        {
        }

        public void DoApply(bool apply)
        {
            try
            {

                // A false argument shows the invalid-values message and neither writes nor saves
                // anything.
                if (apply == true)
                {
                        if (!_isOffline)
                        {
                            if (_modifiedSettings != null)
                            {
                                // Passes the edited copy, the current device, and the repository
                                // device's settings as the values to compare against. SaveAll is
                                // read through its property, which CanSaveAll may have cleared.
                                _core.StartWriteDeviceSettings(_currentDevice,
                                                               _modifiedSettings,
                                                               _repository.GetDevice(_currentDevice.Address).Settings, SaveAll);
                            }
                        }
                        else
                        {
                            // Offline, applying saves to a .dfs file. The dialog answer is true
                            // only when the user confirms a name.
                            var saveFileDialog = new SaveFileDialog();
                            saveFileDialog.DefaultExt = ".dfs";
                            saveFileDialog.Filter = _translator["SAVE_SETTINGS"] + "(*.dfs) | *.dfs";
                            var result = saveFileDialog.ShowDialog();
                            try
                            {
                                if (result == true)
                                {
                                    SaveDeviceSettingsFile(saveFileDialog.FileName);
                                }
                            }
                            catch (NullReferenceException)
                            {
                            }
                        }
                }
                else
                {
                    OnError(new ErrorMessageEventArgs(_translator["PUT_ERR_INVALID"]));
                }
            }
            catch (InvalidOperationException e)
            {
               // The exception message is used as a translation key.
               OnError(new ErrorMessageEventArgs(_translator[e.Message]));
            }
          
        }

        /// <summary>
        /// For Multisense displays, the address, gateway and netmask must all be set. Every other
        /// device passes.
        /// </summary>
        private bool CheckValidIPsRange()
        {
            if (_currentDevice is MultisenseDisplay)
            {
                if (DeviceTCPIP.IpAddress == null || DeviceTCPIP.Gateway == null || DeviceTCPIP.NetMask == null)
                {
                    return false;
                }
            }

            return true;
        }

        public override bool CanDoOK()
        {
            // Offline, OK is always allowed; online, only while the core is free.
            if (CoreStateFree || _isOffline)
            {
                return true;
            }
            return false;
        }

        public override void DoCancel()
        {
            try
            {

                // Pending edits lead to a confirmation dialog; CancelPendingSettings closes the
                // window once confirmed. A NullReferenceException, such as with no device loaded,
                // closes the window at once.
                if (_core.ArePendingSettingsChanges(_currentDevice, _modifiedSettings, _currentDevice.Settings))
                {
                    _userRequest = SettingsUserRequest.CancelPendingSettings;
                    OnUserRequest(new UserRequestEventArgs(_translator["DS_PENDING_CHANGES_CLOSE"], _userRequest, null));
                }
                else
                {
                    base.DoCancel();
                }
            }
            catch (NullReferenceException)
            {
                base.DoCancel();
            }
        }

        protected override bool CanDoCancel()
        {
            if (CoreStateFree || _isOffline)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An outside switch that blocks device operations independently of core state. Setting it
        /// re-evaluates fast learn, pipe calibration, factory reset, network scan and restore.
        /// </summary>
        public bool CanDoOperation
        {
            get
            {
                return _canDoOperation;
            }
            set
            {
                // The flag is stored before the commands are re-evaluated, so their tests see the
                // new value.
                _canDoOperation = value;
                FastLearnCommand.RaiseCanExecuteChanged();
                PipeCalibrationCommand.RaiseCanExecuteChanged();
                FactoryDefaultCommand.RaiseCanExecuteChanged();
                NetworkScanCommand.RaiseCanExecuteChanged();
                RestoreButtonCommand.RaiseCanExecuteChanged();
            }
        }

        private void SetDevice(int selectedDevice)
        {

            if (!_isOffline)
            {
                // Finds the address whose list index equals the selection. When no entry matches,
                // FirstOrDefault yields key 0. A device is replaced only when the repository has
                // one at that address; otherwise the previous device stays current.
                if (_repository.GetDevice((byte)_devicesIndexes.FirstOrDefault(x => x.Value == selectedDevice).Key) != null)
                {
                    _currentDevice = _repository.GetDevice((byte)_devicesIndexes.FirstOrDefault(x => x.Value == selectedDevice).Key);
                }
            }
            else
            {
                if (_repository.GetOfflineDevice((byte)_devicesIndexes.FirstOrDefault(x => x.Value == selectedDevice).Key) != null)
                {
                    _currentDevice = _repository.GetOfflineDevice((byte)_devicesIndexes.FirstOrDefault(x => x.Value == selectedDevice).Key);
                }
            }

            // Multisense devices open on tab 0 and every other device opens on tab 1.
            if ((_currentDevice is MultisenseDetector) || (_currentDevice is MultisenseDisplay))
            {
                SelectedTab = 0;
            }
            else
            {
                SelectedTab = 1;
            }
            if (!_isOffline)
            {
                try
                {
                    // Online, only the read starts here. The working copy and tab contents come
                    // later from the ReadingSettings case of _core_OperationFinished.
                    _core.StartReadDeviceSettings(_currentDevice);
                }
                catch (InvalidOperationException e)
                {
                    OnError(new ErrorMessageEventArgs(_translator[e.Message]));
                }
            }
            else
            {
                // Offline there is nothing to read, so the copy is made and the view refreshed at
                // once.
                _modifiedSettings = (DeviceSettings)_currentDevice.Settings.Clone();
                UpdateView();
                UpdateTabsContent();
            }
        }

        /// <summary>
        /// Returns true when access is refused. Access is granted only when the password stored on
        /// the device object is set and equals the access code in the device's settings. For
        /// example, a stored 1234 against a code of 1234 grants access, while a missing stored
        /// password refuses it.
        /// </summary>
        private bool CheckTelrovexPassword()
        {
            int? devicePassword = null;
            int? settingsPassword = null;
            bool invalidAccess = true;

            if (_currentDevice is TelrovexCommandModule)
            {
                devicePassword = ((TelrovexCommandModule)_currentDevice).Password;
                settingsPassword = ((DevicePasswordsTelrovex)((CommandModuleSettings)_currentDevice.Settings).DevPasswords).AccessCode;
                if (devicePassword != null && devicePassword == settingsPassword)
                {
                    invalidAccess = false;
                }
            }
            else if (_currentDevice is TelrovexDetector)
            {
                devicePassword = ((TelrovexDetector)_currentDevice).Password;
                settingsPassword = ((DeviceMiscellaneousTelrovex)((TelrovexDetectorSettings)_currentDevice.Settings).DevMiscellaneous).AccessCode;
                if (devicePassword != null && devicePassword == settingsPassword)
                {
                    invalidAccess = false;
                }
            }

            // Raises the password query with the settings code as extra data. Its .Value needs a
            // code: a null code, which also covers any device that is neither Telrovex class,
            // throws InvalidOperationException.
            if (invalidAccess)
            {
                _userRequest = SettingsUserRequest.QueryPassword;
                OnUserRequest(new UserRequestEventArgs(_translator["DS_MISC_ACCESS"], SettingsUserRequest.QueryPassword, settingsPassword.Value));
            }

            return invalidAccess;
        }

        /// <summary>
        /// Acts on _userRequest, not on the userRequest argument. Declining closes the window only
        /// for the password query; any other declined request does nothing.
        /// </summary>
        public void UserRequestResponse(bool continueAction, SettingsUserRequest userRequest, object extraData = null)
        {
            if (continueAction)
            {
                switch (_userRequest)
                {
                    case SettingsUserRequest.UpgradeFirmware:
                    case SettingsUserRequest.CancelUpgradeFirmware:
                    case SettingsUserRequest.None:
                        break;
                    case SettingsUserRequest.QueryPassword:
                        // extraData must be a boxed int holding the password the user entered. It
                        // is stored on the device object, then the settings are cloned and shown.
                        if (_currentDevice is TelrovexCommandModule)
                        {
                            ((TelrovexCommandModule)_currentDevice).Password = (int)extraData;
                        }
                        else if (_currentDevice is TelrovexDetector)
                        {
                            ((TelrovexDetector)_currentDevice).Password = (int)extraData;
                        }
                        _modifiedSettings = (DeviceSettings)_currentDevice.Settings.Clone();
                        UpdateTabsContent();
                        break;
                    // Confirming the close request or the scan-finished message closes the window.
                    case SettingsUserRequest.CancelPendingSettings:
                    case SettingsUserRequest.NetworkScanFinished:
                        OnWindowAction(new WindowActionEventArgs(WindowAction.Close, RemoteWindowType.DeviceSettings, true));
                        break;
                    case SettingsUserRequest.ChangeDevice:
                        if (!_isOffline)
                        {
                            // The working copy becomes the repository device's own settings
                            // object. Setting SelectedDevice again, with the index from extraData
                            // (a boxed int), then runs the pending check against those settings
                            // before switching.
                            _modifiedSettings = _repository.GetDevice(_currentDevice.Address).Settings;
                        }
                        else
                        {
                            _modifiedSettings = _repository.GetOfflineDevice(_currentDevice.Address).Settings;
                        }
                        SelectedDevice = (int)extraData;
                        break;
                    case SettingsUserRequest.ApplyFactoryDefault:
                        // The broadcast flag comes from the view and is passed as it stands.
                        _core.StartFactoryDefault(_currentDevice, IsFactoryDefaultBroadcast);
                        break;
                    case SettingsUserRequest.ProgrammedIsolate:
                        _core.StartStopProgrammedIsolate(_currentDevice, IsProgrammedIsolateON);
                        break;
                    case SettingsUserRequest.StartNetworkScan:
                        // IsNetworkScanning is raised at once so the view shows the scan before
                        // the core reports a state change.
                        _core.StartNetworkScan(_currentDevice);
                        OnPropertyChanged(() => IsNetworkScanning);
                        OnPropertyChanged(() => IsModulaser);
                        break;
                    case SettingsUserRequest.StartPipeCalibration:
                        _core.StartPipeCalibration(_currentDevice);
                        break;
                    case SettingsUserRequest.StartFastLearn:
                        _core.StartFastLearn(_currentDevice);
                        break;
                }
            }
            else if (_userRequest == SettingsUserRequest.QueryPassword)
            {
                OnWindowAction(new WindowActionEventArgs(WindowAction.Close, RemoteWindowType.DeviceSettings, true));
            }
        }

        /// <summary>
        /// Decides whether cluster scan is available on the bus setup tab. A command module always
        /// allows it, any non-display non-command-module never does. A Multisense display allows it
        /// unless the com manager's DisplayType is 22 and the device is ModuLaserSTD or
        /// ModuLaserMIN. With no bus setup (a detector, or no settings read yet) nothing is set.
        /// </summary>
        private void UpdateClusterScan()
        {
            if (DeviceBusSetup == null)
                return;

            try
            {
                if (_currentDevice is MultisenseDisplay)
                {
                  
                    // A null com manager is handled like any DisplayType other than 22, which
                    // enables cluster scan.
                    if (_commanager != null && _commanager.DisplayType == 22)
                    {
                        if (_currentDevice.Settings.DevInfo.DeviceType == DeviceType.ModuLaserSTD || _currentDevice.Settings.DevInfo.DeviceType == DeviceType.ModuLaserMIN)
                        {
                            DeviceBusSetup.IsClusterScanEnable = false;
                        }
                        else
                        {
                            // ModuLaserSTD and ModuLaserMIN are the only types that turn it off
                            // while the display type is 22.
                            DeviceBusSetup.IsClusterScanEnable = (true); return;
                        }
                    }
                    else
                    {
                        DeviceBusSetup.IsClusterScanEnable = true;
                    }

                }
                else if (_currentDevice is CommandModule)
                {
                    DeviceBusSetup.IsClusterScanEnable = true;
                }
                else
                {
                    DeviceBusSetup.IsClusterScanEnable = false;
                }
            }
            catch (Exception)
            {
                // DeviceBusSetup was checked as non-null above, so this fallback can set it to
                // false.
                DeviceBusSetup.IsClusterScanEnable = false;
            }


        }

        public void SaveDeviceSettingsFile(string filePath)
        {
            // The edits are copied into the current device first so that the file holds them. This
            // replacement stays in place even when serialization fails.
            _currentDevice.Settings = _modifiedSettings;
            var deviceSettings = new List<DeviceSettings>();
            var devs = new List<Device>();
            // Each offline device's settings are added with its device at the same position, in
            // collection order, so the two lists line up by index.
            foreach (var item in _repository.OfflineDeviceCollection)
            {
                deviceSettings.Add(item.Settings);
                devs.Add(item);
            }
            var serializableSettings = new SerializableDeviceSettings(deviceSettings, devs);


            try
            {
                var serializer = new DeviceSettingsSerializer();
                serializer.Serialize(filePath, serializableSettings);
            }
            catch (Exception)
            {
                // Any serializer failure is reported with the write-permissions message; no
                // exception leaves this method.
                OnError(new ErrorMessageEventArgs(_translator["ERR_IO_XMLWRITEPERMISSIONS"]));
            }
        }

        public void OpenDeviceSettingsFile(string filePath)
        {
            try
            {
                // Puts the window in offline mode and empties the offline collection before
                // loading, so the file's devices replace the old ones.
                InitializeOffline();
                _repository.OfflineDeviceCollection.Clear();
                var deserializer = new DeviceSettingsSerializer();
                var result = deserializer.Deserialize(filePath);
                // i pairs each settings entry with DevicesAddress at the same position. A settings
                // class outside the four tested adds no device, so the lookup after the branches
                // relies on a device already being at that address.
                var i = 0;
                foreach (var item in result.Settings)
                {

                    if (item is MultisenseDetectorSettings)
                    {
                        _repository.AddOfflineDevice(new MultisenseDetector(result.DevicesAddress[i]));
                    }
                    else if (item is MultisenseDisplaySettings)
                    {
                        _repository.AddOfflineDevice(new MultisenseDisplay(result.DevicesAddress[i]));
                    }
                    else if (item is TelrovexCommandModuleSettings)
                    {
                        _repository.AddOfflineDevice(new TelrovexCommandModule(result.DevicesAddress[i]));
                    }
                    else if (item is TelrovexDetectorSettings)
                    {
                        // Telrovex detector settings become an Hssd2Detector only for the
                        // StratosHSSD2 type, which gives those devices the front panel tab.
                        if(item.DevInfo.DeviceType == DeviceType.StratosHSSD2)
                        {
                            _repository.AddOfflineDevice(new Hssd2Detector(result.DevicesAddress[i]));
                        }
                        else
                        {
                            _repository.AddOfflineDevice(new TelrovexDetector(result.DevicesAddress[i]));
                        }          
                    }

                    // The device object is built empty and gets the loaded settings here, through
                    // the repository lookup by address.
                    _repository.GetOfflineDevice(result.DevicesAddress[i]).Settings = item;
                    i++;
                }
                // The first loaded device becomes current. An empty file leaves no current device.
                if (_repository.OfflineDeviceCollection.Count > 0)
                {
                    _currentDevice = _repository.OfflineDeviceCollection[0];
                }
                else
                {
                    _currentDevice = null;
                }
            }
            catch (Exception)
            {
                // On any failure the error is shown and a Multisense detector at address 0 is made
                // current. Then an XmlException is thrown to the caller, without the original
                // exception attached.
                OnError(new ErrorMessageEventArgs(_translator["ERR_SAVE_OPENFILE"]));
                _currentDevice = new MultisenseDetector(0);
                throw new XmlException();
            }
        }
    }
}
