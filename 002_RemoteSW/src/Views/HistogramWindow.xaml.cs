using System;
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The histogram window.
    /// </summary>
    public partial class HistogramWindow : Window
    {
        private HistogramViewModel _viewModel;

        public HistogramWindow(HistogramViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            _viewModel = viewModel;
        }

        /// <summary>
        /// Reading starts once the window is shown, so an error the core reports has a window to show in.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.IsReading = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _viewModel.OnDispose();
        }
    }
}
