using log4net;
using log4net.Config;
using log4net.Repository;
using System.Windows;

namespace MiradorInstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Reads the log4net section of Mirador_Installer_V.dll.config before anything logs.
            ILoggerRepository repository = LogManager.GetRepository(typeof(App).Assembly);
            XmlConfigurator.Configure(repository);
            base.OnStartup(e);
        }
    }
}
