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
    }
}
