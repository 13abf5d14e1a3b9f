/*
 * Runs the client's installer through InstallerHost on a temporary install folder and checks what
 * it leaves behind. The constructor copies the driver setup and the service installer into that
 * folder. It also sets two environment variables: NORROZA_REGISTRY names the folder under which
 * each registry value is read back as a file holding its kind and data, and NORROZA_HOST_LOG names
 * the log in which each started program is recorded with its arguments and the folder it ran in.
 */
using System;
using System.IO;
using Norroza.Capture;
using Norroza.PDF101.Client;
using Norroza.Stubs;
using Xunit;

namespace Norroza.Tests
{
    /// <summary>
    /// Runs the client's installer as the setup does, through the installer host's stand-in, on an
    /// install folder that holds the stand-ins of the driver setup and the service installer.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own random install
        /// folder ending in PDF101, its own registry folder and its own log.
        /// </summary>
        private readonly string _target = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "PDF101")).FullName;
        private readonly string _registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _log = Path.GetTempFileName();

        public InstallerTests()
        {
            Directory.CreateDirectory(Path.Combine(_target, "Driver"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Driver", "setupdrv.exe"), Path.Combine(_target, "Driver", "setupdrv.exe"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "srvinst.exe"), Path.Combine(_target, "srvinst.exe"));
            // Environment variables are process-wide, so this relies on the assembly running tests
            // one at a time.
            Environment.SetEnvironmentVariable("NORROZA_REGISTRY", _registry);
            Environment.SetEnvironmentVariable("NORROZA_HOST_LOG", _log);
        }

        private string Key(string subKey)
        {
            // Maps a subkey of the manufacturer key to its folder. An empty subKey gives the
            // manufacturer key's own folder, because Path.Combine ignores an empty last part.
            return Path.Combine(_registry, "HKEY_LOCAL_MACHINE", "Software", "Norroza Technologies", subKey);
        }

        private void RunSetup(Type installer, params string[] args)
        {
            // The log is emptied first, so each assertion sees only the programs started by the
            // last run.
            File.WriteAllText(_log, "");
            string[] command = new string[args.Length + 2];
            args.CopyTo(command, 0);
            // The folder is passed with a trailing slash, yet Installation Directory is expected
            // without it, so the installer must drop that slash before writing.
            command[args.Length] = "/TARGETDIR=" + _target + "/";
            // The host reads the assembly path from the last argument and looks for /u anywhere in
            // the command line.
            command[args.Length + 1] = installer.Assembly.Location;
            InstallerHost.Main(command);
        }

        [Fact]
        public void InstallWritesTheValuesThenSetsUpTheDriverAndTheService()
        {
            RunSetup(typeof(Installer));

            // Each value file holds the kind, a space, the data in decimal for DWORDs, and a
            // newline.
            Assert.Equal("REG_DWORD 1\n", File.ReadAllText(Path.Combine(Key("PDF101"), "Defaults", "TIFF: Multipage")));
            Assert.Equal("REG_DWORD 0\n", File.ReadAllText(Path.Combine(Key("PDF101"), "Defaults", "REDIRECT: Enabled")));
            Assert.Equal("REG_DWORD 32768\n", File.ReadAllText(Path.Combine(Key("PDF101"), "Message ID")));
            Assert.Equal("REG_SZ " + _target + "\n", File.ReadAllText(Path.Combine(Key("PDF101"), "Installation Directory")));
            Assert.Equal("REG_SZ " + Path.Combine(_target, "Output") + "\n", File.ReadAllText(Path.Combine(Key("PDF101"), "Output Directory")));
            Assert.Equal("REG_SZ " + Path.Combine(_target, "Norroza.PDF101.Client.exe") + "\n", File.ReadAllText(Path.Combine(Key("PDF101"), "Client Application")));
            Assert.Equal("REG_DWORD 0\n", File.ReadAllText(Path.Combine(Key("PDF101"), "Transfer Mode")));
            Assert.Equal("REG_SZ PDF101\n", File.ReadAllText(Path.Combine(Key("PDF101"), "Target Window Title")));
            Assert.Equal("REG_DWORD 0\n", File.ReadAllText(Path.Combine(Key("PDF101"), "PDF: Hide page")));
            // Install starts the driver setup with /Q from the Driver folder, then the service
            // installer from the install folder, in that order.
            Assert.Equal(
                "setupdrv.exe /Q in " + Path.Combine(_target, "Driver") + "\nsrvinst.exe install in " + _target + "\n",
                File.ReadAllText(_log));
        }

        [Fact]
        public void UninstallRemovesTheServiceTheDriverAndTheKeys()
        {
            RunSetup(typeof(Installer));
            // Uninstall runs after an install, so there are keys and programs for it to remove.
            RunSetup(typeof(Installer), "/u");

            // Uninstall runs in the reverse order, service first and then driver, and both run
            // from the Driver folder.
            Assert.Equal(
                "srvinst.exe uninstall in " + Path.Combine(_target, "Driver") + "\nsetupdrv.exe /U in " + Path.Combine(_target, "Driver") + "\n",
                File.ReadAllText(_log));
            Assert.False(Directory.Exists(Key("PDF101")));

            // The capture installer on its own removes its own application key, then the emptied
            // manufacturer key.
            RunSetup(typeof(CaptureInstaller));
            RunSetup(typeof(CaptureInstaller), "/u");
            Assert.False(Directory.Exists(Key("")));
        }
    }
}
