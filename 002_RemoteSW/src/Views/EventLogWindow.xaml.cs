using System;
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The event log window; its filters open in a MultisenseFiltersWindow on the same view model.
    /// </summary>
    public partial class EventLogWindow : Window
    {
        private EventLogViewModel _viewModel;

        public EventLogWindow(EventLogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            _viewModel = viewModel;
        }

        private void Filters_Click(object sender, RoutedEventArgs e)
        {
            new MultisenseFiltersWindow(_viewModel) { Owner = this }.ShowDialog();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _viewModel.OnDispose();
        }
    }
}
