/*
 * Binds the relays window to its RelaysViewModel through DataContext, and keeps the view model in
 * a field only so Window_Closed can call its OnDispose.
 */
using System;
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The relays window.
    /// </summary>
    public partial class RelaysWindow : Window
    {
        private RelaysViewModel _viewModel;

        public RelaysWindow(RelaysViewModel viewModel)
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
