/*
 * Dialog bound to a shared EventLogViewModel, where the keyboard drives it: Return applies the
 * filters if the view model allows, and Escape closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// Interaction logic for MultisenseFiltersWindow.xaml
    /// </summary>
    public partial class MultisenseFiltersWindow : Window
    {
        private EventLogViewModel _viewModel;

        public MultisenseFiltersWindow(EventLogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            _viewModel = viewModel;
        }

        /// <summary>
        /// Preview (tunnelling) handler, so it sees keys before the focused control does.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                // When the check fails, Return does nothing, and the window stays open after
                // applying.
                if (_viewModel.CanApplyFilters())
                {
                    _viewModel.ApplyFilters();
                }
            }
            else if(e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
