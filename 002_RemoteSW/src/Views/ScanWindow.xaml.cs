/*
 * Shows the bus scan through its ScanViewModel, set as DataContext for the bindings, and calls
 * that view model's OnDispose from Window_Closed once the window has closed.
 */
using System;
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The bus scan window.
    /// </summary>
    public partial class ScanWindow : Window
    {
        private ScanViewModel _viewModel;

        public ScanWindow(ScanViewModel viewModel)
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
