using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml;
using RemoteSW.Languages;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The device settings window, online for one device or offline over a settings file. It answers
    /// the view model's questions and disposes it when it closes.
    /// </summary>
    public partial class DeviceSettingsWindow : Window
    {
        private DeviceSettingsViewModel _viewModel;
        private ITranslator _translator;
        /// <summary>
        /// The .dfs file to open offline, or null.
        /// </summary>
        private string _settingsFile;
        private int _expectedPassword;

        public DeviceSettingsWindow(DeviceSettingsViewModel viewModel, ITranslator translator, string settingsFile = null)
        {
            InitializeComponent();
            DataContext = viewModel;
            _viewModel = viewModel;
            _translator = translator;
            _settingsFile = settingsFile;
            _viewModel.UserRequest += ViewModel_UserRequest;
            ((INotifyCollectionChanged)devicesCombo.Items).CollectionChanged += DevicesCombo_ItemsChanged;
        }

        /// <summary>
        /// Starts the view model once its events are handled: Initialize (which clears the device), the
        /// address again, then UpdateStrings, whose device selection starts the read. Offline, the file
        /// is opened instead; a file that does not open closes the window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_settingsFile == null)
            {
                byte address = _viewModel.CurrentDeviceAddress;
                _viewModel.Initialize();
                _viewModel.CurrentDeviceAddress = address;
            }
            else
            {
                try
                {
                    _viewModel.OpenDeviceSettingsFile(_settingsFile);
                }
                catch (XmlException)
                {
                    Close();
                    return;
                }
            }
            _viewModel.UpdateStrings();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _viewModel.OnDispose();
        }

        /// <summary>
        /// The view model selects the device before it sets the new list, and the combo box refuses an
        /// index beyond the items it has, so the selection is read again once the list is in place.
        /// </summary>
        private void DevicesCombo_ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            devicesCombo.GetBindingExpression(Selector.SelectedIndexProperty).UpdateTarget();
        }

        /// <summary>
        /// Asks the user and sends the answer back. The access code is asked in the window's prompt,
        /// which holds back every other request until it is answered; every other question is a
        /// Yes/No box. A core call the answer starts may refuse to start. No to a change of device puts
        /// the combo back on the view model's device once the combo's own selection change is over.
        /// </summary>
        private void ViewModel_UserRequest(object sender, UserRequestEventArgs e)
        {
            if (e.Request == SettingsUserRequest.QueryPassword)
            {
                _expectedPassword = (int)e.ExtraData;
                passwordMessage.Text = e.Message;
                passwordBox.Clear();
                passwordPanel.Visibility = Visibility.Visible;
                devicePanel.IsEnabled = commandsPanel.IsEnabled = false;
                return;
            }
            bool answer = MessageBox.Show(this, e.Message, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            if (!answer && e.Request == SettingsUserRequest.ChangeDevice)
                _ = Dispatcher.BeginInvoke(new Action(() => devicesCombo.GetBindingExpression(Selector.SelectedIndexProperty).UpdateTarget()));
            try
            {
                _viewModel.UserRequestResponse(answer, e.Request, e.ExtraData);
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(this, _translator[ex.Message], Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// A wrong access code is cleared and asked again.
        /// </summary>
        private void PasswordOK_Click(object sender, RoutedEventArgs e)
        {
            int password;
            if (int.TryParse(passwordBox.Password, out password) && password == _expectedPassword)
            {
                passwordPanel.Visibility = Visibility.Collapsed;
                devicePanel.IsEnabled = commandsPanel.IsEnabled = true;
                _viewModel.UserRequestResponse(true, SettingsUserRequest.QueryPassword, password);
            }
            else
            {
                passwordBox.Clear();
            }
        }

        /// <summary>
        /// Refusing the access code closes the window.
        /// </summary>
        private void PasswordCancel_Click(object sender, RoutedEventArgs e)
        {
            passwordPanel.Visibility = Visibility.Collapsed;
            _viewModel.UserRequestResponse(false, SettingsUserRequest.QueryPassword);
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.DoApply(!HasValidationErrors(this));
        }

        /// <summary>
        /// True when a field shown holds a text its property refused.
        /// </summary>
        private static bool HasValidationErrors(DependencyObject element)
        {
            if (Validation.GetHasError(element))
                return true;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                if (HasValidationErrors(VisualTreeHelper.GetChild(element, i)))
                    return true;
            }
            return false;
        }
    }
}
