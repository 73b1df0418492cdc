/*
 * Binds the chart mode chooser to its SelectedChartModeViewModel; the field keeps the view model
 * so Window_Closed can call OnDispose, since MainWindow leaves that to each window it opens.
 */
using System;
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The chart mode chooser.
    /// </summary>
    public partial class SelectedChartModeWindow : Window
    {
        private SelectedChartModeViewModel _viewModel;

        public SelectedChartModeWindow(SelectedChartModeViewModel viewModel)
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
