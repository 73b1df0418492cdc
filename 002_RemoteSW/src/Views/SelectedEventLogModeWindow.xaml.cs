/*
 * Binds the event log mode chooser to its SelectedEventLogModeViewModel and, through
 * Window_Closed, calls OnDispose on that view model after the window has closed; no other cleanup
 * happens here.
 */
using System;
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The event log mode chooser.
    /// </summary>
    public partial class SelectedEventLogModeWindow : Window
    {
        private SelectedEventLogModeViewModel _viewModel;

        public SelectedEventLogModeWindow(SelectedEventLogModeViewModel viewModel)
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
