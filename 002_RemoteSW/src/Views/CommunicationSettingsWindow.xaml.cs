/*
 * Binds the connection dialog to its view model and keeps a reference to it. When the window
 * closes, the view model's OnDispose is called, the same as for the other core windows.
 */
using System;
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The connection window (shown as a dialog).
    /// </summary>
    public partial class CommunicationSettingsWindow : Window
    {
        private CommunicationSettingsViewModel _viewModel;

        public CommunicationSettingsWindow(CommunicationSettingsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            _viewModel = viewModel;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _viewModel.OnDispose();
        }
    }
}
