using System.Windows;

namespace RemoteSW
{
    /// <summary>
    /// The WPF application; its generated Main starts here.
    /// </summary>
    public partial class App : Application
    {
    }
}
