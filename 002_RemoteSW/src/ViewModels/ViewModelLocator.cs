using System.Windows;

namespace RemoteSW.ViewModels
{
    /// <summary>
    /// Keeps what the view models need to know about open windows. Whoever opens or closes the
    /// relays or histogram window sets or clears its entry here and then calls MainViewModel.UpdateView.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// The relays window while it is open, otherwise null.
        /// </summary>
        public Window RelaysWin { get; set; }

        /// <summary>
        /// The histogram window while it is open, otherwise null.
        /// </summary>
        public Window HistogramWin { get; set; }
    }
}
