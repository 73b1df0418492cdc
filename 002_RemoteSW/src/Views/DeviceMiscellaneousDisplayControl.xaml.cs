using System.Windows.Controls;

namespace RemoteSW.Views
{
    /// <summary>
    /// DeviceMiscellaneousDisplayControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DeviceMiscellaneousDisplayControl : UserControl
    {
        /// <summary>
        /// This code-behind only loads the XAML and defines no handlers.
        /// </summary>
        public DeviceMiscellaneousDisplayControl()
        {
            InitializeComponent();
        }
    }
}
