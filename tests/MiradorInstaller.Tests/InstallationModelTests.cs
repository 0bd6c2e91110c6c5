using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MiradorInstaller.Model;
using Xunit;

namespace MiradorInstaller.Tests
{
    // Every model writes the same temp file, so these tests share one class and never run in
    // parallel.
    public class InstallationModelTests
    {
        private class ProgressRecorder : IProgress<int>
        {
            public int Highest { get; private set; }

            public void Report(int value)
            {
                Highest = Math.Max(Highest, value);
            }
        }

        private static string WriteScript(string path, string body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        [Fact]
        public async Task EmbeddedInstallerIsExtractedAndGivesItsVersion()
        {
            var model = new InstallationModel();

            Assert.Equal(Path.Combine(Path.GetTempPath(), "MIRADOR.exe"), model.InstallerPath);
            Assert.True(File.Exists(model.InstallerPath));
            Assert.Equal("V" + FileVersionInfo.GetVersionInfo(model.InstallerPath).FileVersion, await model.GetSoftwareVersionAsync());

            model.DeleteInstallerFile();

            Assert.False(File.Exists(model.InstallerPath));
            model.InstallerPath = string.Empty;
            Assert.Equal("V0.00.00", await model.GetSoftwareVersionAsync());
        }

        [Fact]
        public async Task SilentInstallReportsProgressAndReturnsTheExitCode()
        {
            var model = new InstallationModel();
            // More output than a pipe buffer holds, on both streams, must not stall the installer.
            model.InstallerPath = WriteScript(Path.Combine(Path.GetTempPath(), "mirador-setup-test.sh"), "head -c 200000 /dev/zero\nhead -c 200000 /dev/zero >&2\n[ \"$1\" = /quiet ] && exit 7\nexit 1");
            var progress = new ProgressRecorder();

            var installation = model.StartInstallationAsync(progress);
            Assert.Same(installation, await Task.WhenAny(installation, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal(7, await installation);
            Assert.Equal(100, progress.Highest);
        }

        [Fact]
        public async Task LaunchStartsTheInstalledProgram()
        {
            // Program Files is the empty string on Linux, so the search starts in the current folder.
            var marker = Path.GetFullPath("launched");
            File.Delete(marker);
            Assert.False(await new InstallationModel().LaunchMiradorAsync());

            WriteScript(Path.Combine("Taldelio-EO", "MIRADOR V1.00", "MIRADOR.exe"), "touch \"" + marker + "\"");
            // The relative path is started from its own folder, where this link leads back to it.
            Directory.CreateSymbolicLink(Path.Combine("Taldelio-EO", "MIRADOR V1.00", "Taldelio-EO"), Path.GetFullPath("Taldelio-EO"));
            try
            {
                Assert.True(await new InstallationModel().LaunchMiradorAsync());
                for (var i = 0; i < 100 && !File.Exists(marker); i++)
                {
                    await Task.Delay(50);
                }
                Assert.True(File.Exists(marker));
            }
            finally
            {
                Directory.Delete("Taldelio-EO", true);
            }
        }
    }
}
