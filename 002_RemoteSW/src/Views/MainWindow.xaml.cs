using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Core;
using RemoteModel.Model;
using RemoteModel.ServiceFaultConfiguration;
using RemoteSW.Languages;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The main window. It shows MainViewModel and opens and closes the other windows the view models
    /// ask for, one window per RemoteWindowType at a time.
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainViewModel _viewModel;
        private ICore _core;
        private IComManager _comManager;
        private IDeviceRepository _repository;
        private ITranslator _translator;
        private ViewModelLocator _locator;
        /// <summary>
        /// The open windows by type.
        /// </summary>
        private Dictionary<RemoteWindowType, Window> _windows = new Dictionary<RemoteWindowType, Window>();

        public MainWindow(MainViewModel viewModel, ICore core, IComManager comManager, IDeviceRepository repository, ITranslator translator, ViewModelLocator locator)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _core = core;
            _comManager = comManager;
            _repository = repository;
            _translator = translator;
            _locator = locator;
            DataContext = viewModel;

            _viewModel.WindowActionRequested += ViewModel_WindowActionRequested;
            _viewModel.Error += ViewModel_Error;
            _viewModel.Information += ViewModel_Information;
            _viewModel.ConnectionChanged += ViewModel_ConnectionChanged;
            _core.OperationFinished += Core_OperationFinished;
            Closed += (sender, e) => _viewModel.OnDispose();
        }

        #region Windows
        /// <summary>
        /// The window for a request, with its view model (every RemoteWindowType has one; null would
        /// open nothing). A window takes one line here. Its view model, if a BaseViewModel, is its
        /// DataContext; ShowWindow then handles its events, and the window disposes its view model
        /// itself when it closes.
        /// </summary>
        private Window CreateWindow(RemoteWindowType type, byte deviceAddress)
        {
            switch (type)
            {
                case RemoteWindowType.CommunicationSettings: return new CommunicationSettingsWindow(new CommunicationSettingsViewModel(_core, _translator));
                case RemoteWindowType.DeviceSettings: return new DeviceSettingsWindow(new DeviceSettingsViewModel(_core, _comManager, _repository, deviceAddress, _translator), _translator);
                case RemoteWindowType.Language: return new LanguageWindow(new LanguageViewModel(_translator));
                case RemoteWindowType.About: return new AboutWindow(new AboutViewModel(_translator));
                case RemoteWindowType.Scan: return new ScanWindow(new ScanViewModel(_core, _repository, _translator));
                case RemoteWindowType.BusViewer: return new BusViewerWindow(new BusViewerViewModel(_core, _comManager, _translator));
                case RemoteWindowType.SelectedEventLogMode: return new SelectedEventLogModeWindow(new SelectedEventLogModeViewModel(_core, _repository.GetDevice(deviceAddress), _translator));
                case RemoteWindowType.EventLog: return new EventLogWindow(new EventLogViewModel(_core, _repository.GetDevice(deviceAddress), _translator));
                case RemoteWindowType.SelectedChartMode: return new SelectedChartModeWindow(new SelectedChartModeViewModel(_core, _repository.GetDevice(deviceAddress), _translator));
                case RemoteWindowType.ChartRecord: return new ChartRecordWindow(new ChartRecordViewModel(_core, (Detector)_repository.GetDevice(deviceAddress), _translator));
                case RemoteWindowType.Histogram: return new HistogramWindow(new HistogramViewModel(_core, (Detector)_repository.GetDevice(deviceAddress), _translator));
                case RemoteWindowType.Relays: return new RelaysWindow(new RelaysViewModel(_core, _repository.GetDevice(deviceAddress), _translator));
                default: return null;
            }
        }

        /// <summary>
        /// Opens or closes a window. Opening a window that is already open brings it to the front; one
        /// open for another device (its Tag keeps the address it was opened for) is closed and opened
        /// again for the device asked for.
        /// </summary>
        private void ViewModel_WindowActionRequested(object sender, WindowActionEventArgs e)
        {
            Window window;
            if (e.Action == WindowAction.Open && _windows.TryGetValue(e.Window, out window) && !Equals(window.Tag, e.DeviceAddress))
                window.Close();
            if (_windows.TryGetValue(e.Window, out window))
            {
                if (e.Action == WindowAction.Close)
                    window.Close();
                else
                    window.Activate();
            }
            else if (e.Action == WindowAction.Open)
            {
                window = CreateWindow(e.Window, e.DeviceAddress);
                if (window != null)
                {
                    window.Tag = e.DeviceAddress;
                    ShowWindow(e.Window, window, e.IsModal);
                }
            }
        }

        /// <summary>
        /// Shows the window and handles its view model's events. While the window is open it is kept by
        /// type, and the relays and histogram windows also in the locator; a closed histogram window
        /// ends the OperationInProgress that opening it set. UpdateView follows either change.
        /// </summary>
        private void ShowWindow(RemoteWindowType type, Window window, bool isModal)
        {
            BaseViewModel viewModel = window.DataContext as BaseViewModel;
            if (viewModel != null)
            {
                viewModel.WindowActionRequested += ViewModel_WindowActionRequested;
                viewModel.Error += ViewModel_Error;
                viewModel.Information += ViewModel_Information;
                viewModel.CloseRequested += (sender, e) => window.Close();
            }
            window.Closed += (sender, e) =>
            {
                _windows.Remove(type);
                if (viewModel != null)
                    viewModel.DetachTranslator();
                if (type == RemoteWindowType.Relays)
                {
                    _locator.RelaysWin = null;
                }
                else if (type == RemoteWindowType.Histogram)
                {
                    _locator.HistogramWin = null;
                    _core.OperationInProgress = false;
                }
                _viewModel.UpdateView();
            };
            window.Owner = this;
            _windows[type] = window;
            if (type == RemoteWindowType.Relays)
                _locator.RelaysWin = window;
            else if (type == RemoteWindowType.Histogram)
                _locator.HistogramWin = window;
            _viewModel.UpdateView();

            if (isModal)
                window.ShowDialog();
            else
                window.Show();
        }

        /// <summary>
        /// The open window whose view model raised an event, else this window.
        /// </summary>
        private Window WindowOf(object viewModel)
        {
            return _windows.Values.FirstOrDefault(window => window.DataContext == viewModel) ?? this;
        }
        #endregion

        #region View model events
        private void ViewModel_Error(object sender, ErrorMessageEventArgs e)
        {
            MessageBox.Show(WindowOf(sender), e.Message, Title, MessageBoxButton.OK, e.IsCritical ? MessageBoxImage.Error : MessageBoxImage.Warning);
        }

        private void ViewModel_Information(object sender, MessageEventArgs e)
        {
            MessageBox.Show(WindowOf(sender), e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ViewModel_ConnectionChanged(object sender, ConnectionEventArgs e)
        {
            Title = _comManager.IsConnected ? "RemoteSW - " + _core.ConnectionInfo.Type : "RemoteSW";
        }

        /// <summary>
        /// The view model asks for a quick query of an address not read yet when the selection changes.
        /// </summary>
        private void Devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewModel.ComboSelectionChangedCommand.CanExecute())
                _viewModel.ComboSelectionChangedCommand.Execute();
        }
        #endregion

        #region Menu
        private void OpenSettingsFile_Click(object sender, RoutedEventArgs e)
        {
            if (_windows.ContainsKey(RemoteWindowType.DeviceSettings))
                return;
            var dlg = new OpenFileDialog();
            dlg.Filter = _translator["SAVE_SETTINGS"] + " (*.dfs)|*.dfs";
            if (dlg.ShowDialog(this) == true)
            {
                ShowWindow(RemoteWindowType.DeviceSettings, new DeviceSettingsWindow(new DeviceSettingsViewModel(_core, _comManager, _repository, 0, _translator), _translator, dlg.FileName), false);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LanguageText_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "All files (*.*)|*.*";
            if (dlg.ShowDialog(this) == true)
            {
                _viewModel.SetLanguageText(dlg.FileName);
            }
        }

        /// <summary>
        /// Upgrades through the display (the one device the menu was enabled for) from the folder of
        /// the release file chosen. The progress bar and Cancel are on before the start, since an upgrade
        /// that fails at once has finished (and switched them off) before the start returns.
        /// </summary>
        private void UpgradeFirmware_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "Firmware release (Release.xml)|Release.xml";
            if (dlg.ShowDialog(this) == true)
            {
                _viewModel.ProgressBarVisibility = true;
                cancelUpgradeItem.IsEnabled = true;
                try
                {
                    _core.StartFirmwareUpgrade(_repository.DeviceCollection.First(device => device is MultisenseDisplay), Path.GetDirectoryName(dlg.FileName), true, UpgradeMode.All);
                }
                catch (InvalidOperationException ex)
                {
                    _viewModel.ProgressBarVisibility = false;
                    cancelUpgradeItem.IsEnabled = false;
                    MessageBox.Show(this, _translator[ex.Message], Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void CancelUpgrade_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, "Cancel the firmware upgrade?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            try
            {
                _core.CancelFirmwareUpgrade();
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(this, _translator[ex.Message], Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The main view model does not follow the firmware upgrade, so its end is reported here.
        /// </summary>
        private void Core_OperationFinished(object sender, OperationFinishedEventArgs e)
        {
            if (e.Operation == MainState.UpgradingFirmware)
            {
                _viewModel.ProgressBarVisibility = false;
                cancelUpgradeItem.IsEnabled = false;
                MessageBox.Show(this, e.Error == null ? "The firmware upgrade has finished." : _translator[RemoteModelExceptionToDescriptionConverter.GetDescription(e.Error)],
                                Title, MessageBoxButton.OK, e.Error == null ? MessageBoxImage.Information : MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
