/*
 * Binds the bus viewer window to its view model and keeps a reference to it, so the view model's
 * OnDispose can be called once the window has closed.
 */
using System;
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The bus viewer window.
    /// </summary>
    public partial class BusViewerWindow : Window
    {
        private BusViewerViewModel _viewModel;

        public BusViewerWindow(BusViewerViewModel viewModel)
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
