/*
 * Binds the about window to the view model it is given, and keeps no other state.
 */
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The about window.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow(AboutViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
