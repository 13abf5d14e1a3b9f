/*
 * Writes this program's settings to the registry at install time. After the base install step
 * runs, six values are stored under the machine-wide Software key, beneath the manufacturer key
 * returned by the base class and an application subkey named PDF101: the installation and output
 * directories, the client executable path, a transfer mode, a target window title and a hide-page
 * flag. The two GetApplicationKey overloads supply that subkey for the two ways the code reaches
 * the registry, a managed RegistryKey or a raw handle. Which way is used depends only on whether
 * the operating system is 64-bit.
 */
namespace Norroza.PDF101.Client {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.IO;
    using Microsoft.Win32;
    using Norroza.Capture;
    using Norroza.Interop;
    using Norroza.Interop.Util;
    using Norroza.IO;

    /// <summary>
    /// RunInstaller(true) lets installer tooling, such as InstallUtil or a setup custom action,
    /// find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class Installer : CaptureInstaller {

        public Installer() {
            InitializeComponent();
        }

        protected override RegistryKey GetApplicationKey(RegistryKey manufacturerKey) {
            return manufacturerKey.CreateSubKey("PDF101");
        }

        /// <summary>
        /// Handle-based counterpart of the overload above. The caller owns the returned handle and
        /// must close it with RegCloseKey.
        /// </summary>
        protected override nuint GetApplicationKey(nuint manufacturerKey) {
            return RegistryUtility.RegCreateSubKeyHandle(manufacturerKey, "PDF101");
        }

        protected override void OnAfterInstallInternal(IDictionary savedState) {
            // The base post-install work runs before this program's values are added.
            base.OnAfterInstallInternal(savedState);

            // Add relevant captures settings required by this program
            // Installation directory
            string installationDirectory = PathExtensions.PreparePath(this.Context.Parameters["TARGETDIR"]);

            // Output directory
            string outputDirectory = PathExtensions.CombineSafe(this.Context.Parameters["TARGETDIR"], "Output");

            // Client Application
            string clientApplication = PathExtensions.CombineSafe(installationDirectory, "Norroza.PDF101.Client.exe");

            // 64 bit OS: 
            if(WowCommon.Is64BitOperatingSystem) {
                // On a 64-bit system every key is opened and written through RegistryUtility
                // handles instead of the managed Registry classes. Each handle opened here is
                // closed below in reverse order of opening.
                UIntPtr hkey_LOCAL_MACHINE_SOFTWARE = RegistryUtility.RegGetKeyHandle("Software");
                UIntPtr norrozaSubKey = GetManufacturerKey(hkey_LOCAL_MACHINE_SOFTWARE);
                UIntPtr applicationKey = GetApplicationKey(norrozaSubKey);

                // Installation Directory stores the PreparePath form of TARGETDIR, while Output
                // Directory was built from the raw TARGETDIR value.
                RegistryUtility.RegSetKeyValue(applicationKey, "Installation Directory", installationDirectory, RegistryValueKind.String);
                RegistryUtility.RegSetKeyValue(applicationKey, "Output Directory", outputDirectory, RegistryValueKind.String);
                RegistryUtility.RegSetKeyValue(applicationKey, "Client Application", clientApplication, RegistryValueKind.String);
                // Both DWord values are written as 0 here and in the 32-bit branch, so the two
                // branches leave the same settings.
                RegistryUtility.RegSetKeyValue(applicationKey, "Transfer Mode", 0, RegistryValueKind.DWord);
                RegistryUtility.RegSetKeyValue(applicationKey, "Target Window Title", "PDF101", RegistryValueKind.String);
                RegistryUtility.RegSetKeyValue(applicationKey, "PDF: Hide page", 0, RegistryValueKind.DWord);

                RegistryUtility.RegCloseKey(applicationKey);
                RegistryUtility.RegCloseKey(norrozaSubKey);
                RegistryUtility.RegCloseKey(hkey_LOCAL_MACHINE_SOFTWARE);
            } else {
                // 32 bit OS:  Registry keys are just fine (below)
                RegistryKey hkey_LOCAL_MACHINE_SOFTWARE = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
                RegistryKey norrozaSubKey = GetManufacturerKey(hkey_LOCAL_MACHINE_SOFTWARE);
                RegistryKey applicationKey = GetApplicationKey(norrozaSubKey);

                applicationKey.SetValue("Installation Directory", installationDirectory, RegistryValueKind.String);
                applicationKey.SetValue("Output Directory", outputDirectory, RegistryValueKind.String);
                applicationKey.SetValue("Client Application", clientApplication, RegistryValueKind.String);
                applicationKey.SetValue("Transfer Mode", 0, RegistryValueKind.DWord);
                applicationKey.SetValue("Target Window Title", "PDF101", RegistryValueKind.String);
                applicationKey.SetValue("PDF: Hide page", 0, RegistryValueKind.DWord);

                applicationKey.Close();
                norrozaSubKey.Close();
                hkey_LOCAL_MACHINE_SOFTWARE.Close();
            }
        }

        /// <summary>
        /// Disposes the container created by InitializeComponent before the base installer releases
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region "Component Layout"

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }

        private System.ComponentModel.IContainer components = null;
        #endregion
    }
}
