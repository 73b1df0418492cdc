using System.Configuration;
using System.Net;
using System.Windows;
using Connection;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Core;
using RemoteSW.Languages;
using RemoteSW.ViewModels;
using RemoteSW.Views;

namespace RemoteSW
{
    /// <summary>
    /// The WPF application; its generated Main starts here. It joins the library and opens the main
    /// window. The timers are DispatcherTimers, so the ComManager and the Core run and raise their
    /// events on this UI thread. The address a display is reconnected at after a factory default comes
    /// from App.config (appSettings FactoryDefaultIpAddress, FactoryDefaultTcpPort) when set there.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string ipAddress = ConfigurationManager.AppSettings["FactoryDefaultIpAddress"];
            string tcpPort = ConfigurationManager.AppSettings["FactoryDefaultTcpPort"];
            if (!string.IsNullOrEmpty(ipAddress))
                ApplyFactoryDefaultOperation.DefaultIpAddress = IPAddress.Parse(ipAddress);
            if (!string.IsNullOrEmpty(tcpPort))
                ApplyFactoryDefaultOperation.DefaultTcpPort = int.Parse(tcpPort);

            ComManager comManager = new ComManager(new ConnectionFactory(), new DispatcherTimer(), new DispatcherTimer(), new DispatcherTimer());
            DeviceRepository repository = new DeviceRepository();
            RemoteModel.Core.Core core = new RemoteModel.Core.Core(comManager, new DispatcherTimer(), repository);
            Translator translator = new Translator();
            ViewModelLocator locator = new ViewModelLocator();
            MainViewModel mainViewModel = new MainViewModel(core, comManager, repository, translator, locator);

            MainWindow = new MainWindow(mainViewModel, core, comManager, repository, translator, locator);
            MainWindow.Show();
        }
    }
}
