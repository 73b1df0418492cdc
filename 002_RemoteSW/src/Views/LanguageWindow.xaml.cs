/*
 * Sets the given LanguageViewModel as the picker's DataContext; the window keeps no reference to
 * it and has no close handler.
 */
using System.Windows;
using RemoteSW.ViewModels;

namespace RemoteSW.Views
{
    /// <summary>
    /// The language picker.
    /// </summary>
    public partial class LanguageWindow : Window
    {
        public LanguageWindow(LanguageViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
