/*
 * Shows a chart record view model as the window's data context, and releases the view model from
 * the core and its live timer when the window closes.
 */
using System;
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The chart record window: the samples as a list.
    /// </summary>
    public partial class ChartRecordWindow : Window
    {
        private ChartRecordViewModel _viewModel;

        public ChartRecordWindow(ChartRecordViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            _viewModel = viewModel;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stops the live timer and unsubscribes from the core's events, so later core jobs no
            // longer reach this closed window's view model.
            _viewModel.OnDispose();
        }
    }
}
