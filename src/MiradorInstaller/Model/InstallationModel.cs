/*
 * Wraps an installer executable embedded as a resource. The constructor extracts it to the temp
 * folder and stores the path in InstallerPath, which is left empty if extraction fails. Other
 * methods read that path to report the file version, run the installer silently while reporting
 * simulated progress, or delete the extracted file. Separately, the model can launch the installed
 * program found under Program Files, or uninstall it through the registry's uninstall entries.
 * Most failures are swallowed and turned into default results such as "V0.00.00", false or null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using Microsoft.Win32;

namespace MiradorInstaller.Model
{
    public class InstallationModel
    {
        /// <summary>
        /// Set once by the constructor and empty when the resource is missing or cannot be written.
        /// </summary>
        public string InstallerPath;
        public InstallationModel()
        {
            InstallerPath = GetInstallerPath();
        }

        public async Task<string> GetSoftwareVersionAsync()
        {
            if (string.IsNullOrEmpty(InstallerPath) || !File.Exists(InstallerPath))
            {
                return "V0.00.00";
            }

            try
            {
                await Task.Delay(50); // Szimulált aszinkron művelet
                // If the file carries no version resource, FileVersion is null and the result is
                // just "V".
                var versionInfo = FileVersionInfo.GetVersionInfo(InstallerPath);
                return "V" + versionInfo.FileVersion;
            }
            catch (Exception)
            {
                return "V0.00.00"; // Hibakezelés
            }
        }

        /// <summary>
        /// Expects a non-empty InstallerPath; Start throws on an empty file name, and exceptions
        /// here are not caught.
        /// </summary>
        public async Task<int> StartInstallationAsync(IProgress<int> progress)
        {
            // Start a silent installation
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = InstallerPath,
                    Arguments = "/quiet",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };

            // Start must come before BeginOutputReadLine and BeginErrorReadLine, which throw on a
            // process that has not started.
            process.Start();
            // Drain both redirected streams, so a talkative installer never blocks on a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Simulate progress reporting while waiting for exit
            var progressSimulation = Task.Run(async () =>
            {
                // Reports 0 to 100, which is 101 steps about 15 ms apart, so roughly 1.5 s in
                // total. This is unrelated to the installer's real progress, and a null progress
                // is allowed.
                for (int i = 0; i <= 100; i++)
                {
                    progress?.Report(i);
                    await Task.Delay(15);
                }
            });

            // Completes only when both the progress loop has finished and the process has exited.
            // WaitForExit blocks a thread pool thread for that time.
            await Task.WhenAll(progressSimulation, Task.Run(() => process.WaitForExit()));

            return process.ExitCode;
        }

        public async Task<bool> LaunchMiradorAsync()
        {
            try
            {
                // A null path gives false, and any exception from Process.Start is also turned
                // into false.
                var miradorPath = await FindMiradorExecutableAsync();
                if (!string.IsNullOrEmpty(miradorPath))
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = miradorPath,
                        UseShellExecute = true,
                        WorkingDirectory = Path.GetDirectoryName(miradorPath)
                    };
                    
                    Process.Start(startInfo);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task<string> FindMiradorExecutableAsync()
        {
            try
            {
                // Common installation paths where MIRADOR.exe might be located
                var commonPaths = new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                };

                foreach (var basePath in commonPaths)
                {
                    var taldelioPath = Path.Combine(basePath, "Taldelio-EO");
                    
                    // Versioned folders matching the pattern are searched first, in directory
                    // enumeration order, and then the unversioned folder. The first existing
                    // executable wins.
                    if (Directory.Exists(taldelioPath))
                    {
                        // Look for any MIRADOR VX.XX directory (version independent)
                        var miradorVersionDirs = Directory.GetDirectories(taldelioPath, "MIRADOR V*", SearchOption.TopDirectoryOnly);
                        foreach (var miradorVersionDir in miradorVersionDirs)
                        {
                            var exeNames = new[] { "MIRADOR.exe", "Mirador.exe", "mirador.exe" };
                            foreach (var exeName in exeNames)
                            {
                                var exePath = Path.Combine(miradorVersionDir, exeName);
                                if (File.Exists(exePath))
                                {
                                    return exePath;
                                }
                            }
                        }
                        
                        // Also check for basic MIRADOR directory (without version)
                        var miradorBasePath = Path.Combine(taldelioPath, "MIRADOR");
                        if (Directory.Exists(miradorBasePath))
                        {
                            var exeNames = new[] { "MIRADOR.exe", "Mirador.exe", "mirador.exe" };
                            foreach (var exeName in exeNames)
                            {
                                var exePath = Path.Combine(miradorBasePath, exeName);
                                if (File.Exists(exePath))
                                {
                                    return exePath;
                                }
                            }
                        }
                    }
                }

                // Null means no candidate was found; LaunchMiradorAsync then reports false.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

       public async Task UninstallSoftwareAsync()
        {
            // Keressen a registry-ben
            var uninstallCommand = await FindUninstallCommandAsync("MIRADOR");
            // When no uninstall entry matches, the method returns without doing anything or
            // signalling an error.
            if (!string.IsNullOrEmpty(uninstallCommand))
            {
                await ExecuteUninstallProcessAsync(uninstallCommand);
            }  
        }

        public string GetInstallerPath()
        {
            var resourceName = "MiradorInstaller.Tools.Installers.MIRADOR.exe";
            // The file name in the temp folder is fixed, and FileMode.Create overwrites any
            // earlier extraction each time a model is constructed.
            var exePath = Path.Combine(Path.GetTempPath(), "MIRADOR.exe");

            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        return string.Empty;
                    }

                    using (var fileStream = new FileStream(exePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        stream.CopyTo(fileStream);
                        fileStream.Flush(); // Ensure all data is written
                    }

                    return exePath; // Return the path where the executable is extracted
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private async Task<string> FindUninstallCommandAsync(string softwareName)
        {
            // Runs on the thread pool. It searches the native uninstall key first, then the 32-bit
            // WOW6432Node view. This is a case-insensitive substring match, so the first product
            // whose DisplayName merely contains the name is chosen.
            return await Task.Run(() =>
            {
                foreach (var rootPath in new[] {
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                    @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" })
                {
                    using (var uninstallKey = Registry.LocalMachine.OpenSubKey(rootPath))
                    {
                        if (uninstallKey == null) continue;

                        foreach (var subKeyName in uninstallKey.GetSubKeyNames())
                        {
                            using (var subKey = uninstallKey.OpenSubKey(subKeyName))
                            {
                                var displayName = subKey?.GetValue("DisplayName")?.ToString();
                                if (!string.IsNullOrEmpty(displayName) && displayName.Contains(softwareName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // Returns at the first match even if that entry has no
                                    // UninstallString, giving null without trying later entries.
                                    return subKey?.GetValue("UninstallString")?.ToString();                                    
                                }
                            }
                        }
                    }
                }
                return null;
            });
        }

        public void DeleteInstallerFile()
        {
            try
            {
                // Deleting a missing file does not throw. An empty path does throw, and that
                // exception is swallowed here.
                File.Delete(InstallerPath);
            }
            catch (Exception)
            { }
        }

        private async Task ExecuteUninstallProcessAsync(string uninstallCommand)
        {
            await Task.Run(() =>
            {
                // Ha az uninstallCommand tartalmazza az "msiexec.exe /" sztringet (vagy bármilyen más msi-s telepítő)
                if (uninstallCommand.IndexOf("msiexec.exe /", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    using Process silentUninstallProcess = new Process();
                    
                    // A parancs kódjából keresse ki a GUID-ot
                    int guidStart = uninstallCommand.IndexOf("{");
                    // Takes the first "{...}" span with its braces, for example "MsiExec.exe
                    // /X{…}" gives "{…}". Guid.TryParse accepts the braced format, and the method
                    // returns early if no valid GUID is found.
                    int guidEnd = guidStart >= 0 ? uninstallCommand.IndexOf("}", guidStart) : -1;
                    if (guidEnd < 0 || !Guid.TryParse(uninstallCommand.Substring(guidStart, guidEnd - guidStart + 1), out _))
                    {
                        return;
                    }
                    string guid = uninstallCommand.Substring(guidStart, guidEnd - guidStart + 1);
                    
                    silentUninstallProcess.StartInfo.FileName = "msiexec.exe";
                    // msiexec's /x removes the product with this product code, and /quiet
                    // suppresses its UI.
                    silentUninstallProcess.StartInfo.Arguments = $"/x {guid} /quiet";

                    silentUninstallProcess.StartInfo.CreateNoWindow = true;
                    silentUninstallProcess.StartInfo.UseShellExecute = false;
                    silentUninstallProcess.EnableRaisingEvents = true;

                    silentUninstallProcess.Start();
                    // Blocks the worker thread until the uninstall finishes; the exit code is not
                    // examined.
                    silentUninstallProcess.WaitForExit();
                }
            });
        }
    }
}
