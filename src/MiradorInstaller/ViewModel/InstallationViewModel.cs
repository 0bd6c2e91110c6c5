/*
 * Drives the installer screen: on construction it fills in the status and version labels, then
 * queues the full install on the UI dispatcher at Background priority. The install removes the old
 * version and runs the new installer while a loop fakes progress up to 90%. It then either reports
 * a nonzero exit code or animates to 100%, launches the installed program, deletes the installer
 * file and shuts the app down. After each change to Progress, UpdateFormattedValue must be called
 * to keep the percentage text in step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiradorInstaller.Model;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using log4net;

namespace MiradorInstaller.ViewModel
{
    public partial class InstallationViewModel : ObservableObject
    {
        private readonly InstallationModel _installationModel;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(InstallationViewModel));

        /// <summary>
        /// Each [ObservableProperty] field gets a generated public property that raises
        /// PropertyChanged; assign that property, not the field, or the UI won't update.
        /// </summary>
        [ObservableProperty]
        private string _formattedValue;

        [ObservableProperty]
        private string _buttonName;

        [ObservableProperty]
        private string _status;

        [ObservableProperty]
        private string _installerName;

        private double _progress;

        /// <summary>
        /// Progress value from 0 to 100.
        /// </summary>
        public double Progress
        {
            get => _progress;
            // Any value from 96 up to just under 100 is stored as 100, so 96.4 becomes 100 while
            // 95 and 100 pass through unchanged; FormattedValue is not refreshed here.
            set
            {
                // Round 96% and above (below 100%) up to 100%
                if (value >= 96 && value < 100)
                {
                    _progress = 100;
                }
                else
                {
                    _progress = value;
                }
                OnPropertyChanged(nameof(Progress));
            }
        }

        public InstallationViewModel()
        {
            _installationModel = new InstallationModel();
            // Initialize UI
            InitializeUI();

            _logger.Info("Application started");

            // Start installation automatically using dispatcher, ensuring it runs after window is fully loaded
            Application.Current.Dispatcher.BeginInvoke(new Func<Task>(async () =>
            {
                try
                {
                    _logger.Info("Starting automatic installation");
                    await StartInstallationAsync();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to start installation: " + ex.Message, ex);
                    Status = "Installation failed!";
                    MessageBox.Show("Please contact customer support at support@vendor.example", "Installation failed",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }), DispatcherPriority.Background);
        }

        private async void InitializeUI()
        {
            _logger.Debug("Initializing UI");
            Status = "Ready!";
            Progress = 0;
            UpdateFormattedValue();

            // This first await hands control back to the constructor, so ButtonName and
            // InstallerName are filled in later, once the version lookup finishes.
            string version = await _installationModel.GetSoftwareVersionAsync();
            _logger.Info($"Software version: {version}");

            // A version longer than two characters goes on its own line under the product name, so
            // "2.5.1" gives two lines while "12" stays on one.
            ButtonName = version.Length > 2 ? "MIRADOR" + Environment.NewLine + version : "MIRADOR " + version;
            InstallerName = "MIRADOR Installer " + version;
        }

        private async Task StartInstallationAsync()
        {
            try
            {
                _logger.Info("Starting installation process");

                Status = "Please wait...";
                Progress = 0;
                UpdateFormattedValue();

                // Remove the previous version first
                _logger.Debug("Starting uninstall process");
                await _installationModel.UninstallSoftwareAsync();
                _logger.Info("Uninstall completed, starting new installation");

                Status = "Installation in progress...";

                using (var cts = new CancellationTokenSource())
                {
                    // The simulation starts before the installer is awaited so the bar moves while
                    // it runs; it is cancelled and awaited only after the installer returns, so no
                    // simulated update lands after the result is shown.
                    Task progressTask = SimulateProgressAsync(cts.Token);

                    int exitCode = await _installationModel.StartInstallationAsync(null);

                    cts.Cancel();
                    try
                    {
                        await progressTask;
                    }
                    catch (OperationCanceledException)
                    {
                        _logger.Debug("Progress task cancelled - this is expected behavior");
                    }

                    _logger.Info($"Installation process completed with exit code: {exitCode}");

                    // Any nonzero exit code counts as failure: progress resets to 0, the code is
                    // shown in the status, and the app stays open.
                    if (exitCode != 0)
                    {
                        _logger.Error($"Installation failed with exit code: {exitCode}");
                        Status = $"Installation failed!{Environment.NewLine}Error code : {exitCode}";
                        Progress = 0;
                        UpdateFormattedValue();
                        return;
                    }

                    _logger.Info("Installation successful, shutting down application");
                    // Steps one point every 100 ms from wherever the simulation stopped (at most
                    // 90), so finishing takes about a second or more.
                    await AnimateProgressToCompletionAsync(100, 100);
                    await _installationModel.LaunchMiradorAsync();

                    Status = "Installation completed successfully!";
                    _installationModel.DeleteInstallerFile();

                    // Small delay to show completion status before shutdown
                    await Task.Delay(1000);
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from uninstall, install, launch or file deletion end here; progress
                // resets and the app stays open.
                _logger.Error("Installation failed with error: " + ex.Message, ex);
                Status = "Installation failed!";
                MessageBox.Show("Please contact customer support at support@vendor.example", "Installation failed",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                Progress = 0;
                UpdateFormattedValue();
            }
        }

        private async Task SimulateProgressAsync(CancellationToken cancellationToken)
        {
            // Advance progress up to 90% while the installer runs, slowing down as it grows
            double currentProgress = 0;
            _logger.Debug("Starting progress simulation");

            while (currentProgress < 90 && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(200, cancellationToken);

                    // Steps shrink as progress grows: 1.6 points at 0%, 1.6 × 0.7 = 1.12 at 50%,
                    // each with up to ±0.25 of jitter. The smallest step, 0.736 − 0.25 near 90%,
                    // is still positive, so progress never goes back. Reaching 90% takes roughly
                    // 80 ticks of 200 ms, about 16 seconds.
                    double speedFactor = 1 - currentProgress / 100 * 0.6;
                    double increment = 1.6 * speedFactor;
                    double jitter = (new Random().NextDouble() - 0.5) * 0.5;
                    increment += jitter;

                    // The cap at 90 keeps the simulation clear of the 96% rounding in the Progress
                    // setter; the loop then ends and the bar holds until the installer returns.
                    currentProgress = Math.Min(90, currentProgress + increment);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Progress = Math.Round(currentProgress);
                        UpdateFormattedValue();
                    });

                    _logger.Debug($"Simulated progress: {currentProgress:F1}%");
                }
                catch (OperationCanceledException)
                {
                    _logger.Debug("Progress simulation cancelled - installation completed");
                    break;
                }
                catch (Exception ex)
                {
                    _logger.Warn("Error in progress simulation: " + ex.Message);
                }
            }
        }

        private async Task AnimateProgressToCompletionAsync(int animationIntervalMS, int targetProgress)
        {
            // Smoothly animate progress from current value to target completion
            double currentProgress = Progress;
            _logger.Debug($"Animating progress from {currentProgress}% to {targetProgress}%");

            // Once a step reaches 96, the setter stores 100, so the remaining steps to the target
            // already show 100.
            while (currentProgress < targetProgress)
            {
                currentProgress = Math.Min(targetProgress, currentProgress + 1);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    Progress = Math.Round(currentProgress);
                    UpdateFormattedValue();
                });

                await Task.Delay(animationIntervalMS);
            }

            Status = "Launching MIRADOR...";
            _logger.Debug("Progress animation completed at 100%");
        }

        private void UpdateFormattedValue()
        {
            // Progress is a double, so whole values print without decimals; for example 45 gives
            // "45 %".
            FormattedValue = $"{Progress} %";
        }

        /// <summary>
        /// The toolkit generates CloseButtonCommand and MinimizeButtonCommand from these methods
        /// for the view to bind to.
        /// </summary>
        [RelayCommand] private void CloseButton()
        {
            Application.Current.Shutdown();
        }

        [RelayCommand] private void MinimizeButton()
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }
    }
}
