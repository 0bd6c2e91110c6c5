/*
 * Sets a dark theme before the XAML is built, binds a new installation view model (whose
 * constructor queues the install), and lets the user drag the window with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MiradorInstaller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            StyleManager.ApplicationTheme = new Windows11Theme(Windows11Palette.ColorVariation.Dark);
            InitializeComponent();
            DataContext = new ViewModel.InstallationViewModel();

            // Once loaded, switching Topmost on around Activate and Focus brings the window to the
            // front without leaving it pinned above other windows.
            this.Loaded += (s, e) =>
            {
                // Forcefully focus window
                this.Topmost = true;
                this.Activate();
                this.Focus();
                this.Topmost = false;
            };
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

    }
}
