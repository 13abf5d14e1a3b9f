/*
 * Runs as an installer custom action that, once the files are in place, writes default registry
 * settings under the Software key in a manufacturer key, an application key and a Defaults subkey,
 * and then starts the driver setup tool and the service installer. On uninstall it runs the same
 * tools in reverse order and then removes the registry data. On a 64-bit system the registry work
 * uses raw handles through RegistryUtility; otherwise it uses managed RegistryKey objects. Key
 * names come from virtual getters that both install and uninstall call, so a derived installer
 * changes both paths at once. Both phases need the TARGETDIR context parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using Norroza.Interop;
using Norroza.Interop.Util;
using Norroza.IO;

namespace Norroza.Capture
{
    /// <summary>
    /// RunInstaller(true) lets the setup's custom action find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class CaptureInstaller : Installer
    {
        #region Public Methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public CaptureInstaller()
        {
            // Creates the components container that Dispose releases later.
            InitializeComponent();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Virtual so a derived installer can use another manufacturer name. CreateSubKey opens the
        /// key, or creates it if it is missing.
        /// </summary>
        protected virtual RegistryKey GetManufacturerKey(RegistryKey softwareKey)
        {
            // The caller owns the returned key and must close it, as both OnAfterInstall and
            // OnBeforeUninstall do.
            return softwareKey.CreateSubKey("Norroza Technologies");
        }

        /// <summary>
        /// Handle-based twin of the overload above, used on 64-bit systems. An override must change
        /// both so the two paths agree.
        /// </summary>
        protected virtual nuint GetManufacturerKey(nuint softwareKey)
        {
            // The result is a raw handle, so the caller must release it with RegCloseKey;
            // OnAfterInstall does this in child-first order.
            return RegistryUtility.RegCreateSubKeyHandle(
                softwareKey,
                "Norroza Technologies"
            );
        }

        /// <summary>
        /// Same rule as the manufacturer key: override both overloads together.
        /// </summary>
        protected virtual RegistryKey GetApplicationKey(RegistryKey manufacturerKey)
        {
            return manufacturerKey.CreateSubKey("Norroza Capture");
        }

        /// <summary>
        /// Called with the handle from GetManufacturerKey(nuint), and its result is closed by the
        /// caller like any other handle here.
        /// </summary>
        protected virtual nuint GetApplicationKey(nuint manufacturerKey)
        {
            return RegistryUtility.RegCreateSubKeyHandle(
                manufacturerKey,
                "Norroza Capture"
            );
        }

        /// <summary>
        /// Runs in this order: registry defaults, the derived-class hook, driver setup, then
        /// service install. Each tool is waited for before the next one starts.
        /// </summary>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            // The base call raises the AfterInstall event before any registry default is written.
            base.OnAfterInstall(savedState);

            // TARGETDIR must be present in the installer context parameters. The driver setup tool
            // sits in its Driver subfolder.
            string targetDir = PathExtensions.PreparePath(Context.Parameters["TARGETDIR"]);
            // The Driver folder is both where setupdrv.exe sits and the working directory it runs
            // in.
            string drvDir = PathExtensions.CombineSafe(targetDir, "Driver");

            // Both service installer paths are built here, and File.Exists picks one of them after
            // driver setup.
            string srvinst = PathExtensions.CombineSafe(targetDir, "srvinst.exe");
            string srvinst64 = PathExtensions.CombineSafe(targetDir, "srvinst_x64.exe");
            string setupdrv = PathExtensions.CombineSafe(drvDir, "setupdrv.exe");

            // Both branches write the same names and values, so any change to one must be made in
            // the other.
            if (WowCommon.Is64BitOperatingSystem)
            {
                // Each handle is derived from the one before it, so softwareKey must be opened
                // first and the chain kept in this order.
                nuint softwareKey = RegistryUtility.RegGetKeyHandle("Software");
                nuint manufacturerKey = GetManufacturerKey(softwareKey);
                nuint applicationKey = GetApplicationKey(manufacturerKey);
                // Defaults holds the per-output Enabled flags, while the application key holds the
                // preprocessing settings and the Hide page flags.
                nuint defaultsKey = RegistryUtility.RegCreateSubKeyHandle(applicationKey, "Defaults");

                // Preprocessing starts switched off, with an empty application path written next
                // to it.
                RegistryUtility.RegSetKeyValue(
                    applicationKey,
                    "Enable Preprocessing",
                    0,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    applicationKey,
                    "Preprocessing Application",
                    "",
                    RegistryValueKind.String
                );

                RegistryUtility.RegSetKeyValue(
                    applicationKey,
                    "Message ID",
                    32768,
                    RegistryValueKind.DWord
                );

                // A Hide page flag of 1 is written for EMF, PDF, TXT, REDIRECT and Agent; Agent
                // gets no Enabled entry in Defaults.
                RegistryUtility.RegSetKeyValue(
                    applicationKey,
                    "EMF: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    applicationKey,
                    "PDF: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    applicationKey,
                    "TXT: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    applicationKey,
                    "REDIRECT: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    applicationKey,
                    "Agent: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    defaultsKey,
                    "EMF: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    defaultsKey,
                    "PDF: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    defaultsKey,
                    "TXT: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                // Redirect is the only output that starts disabled.
                RegistryUtility.RegSetKeyValue(
                    defaultsKey,
                    "REDIRECT: Enabled",
                    0,
                    RegistryValueKind.DWord
                );

                // BMP and TIFF get Enabled entries in Defaults but no Hide page entry on the
                // application key.
                RegistryUtility.RegSetKeyValue(
                    defaultsKey,
                    "BMP: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    defaultsKey,
                    "TIFF: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                // The TIFF defaults are 1 bit per pixel, a Compression value of 4 and Multipage
                // on; these numbers are written as they stand.
                RegistryUtility.RegSetKeyValue(
                    defaultsKey,
                    "TIFF: Bits per pixel",
                    1,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    defaultsKey,
                    "TIFF: Compression",
                    4,
                    RegistryValueKind.DWord
                );

                RegistryUtility.RegSetKeyValue(
                    defaultsKey,
                    "TIFF: Multipage",
                    1,
                    RegistryValueKind.DWord
                );

                // Handles are closed child first, the reverse of the order they were opened.
                RegistryUtility.RegCloseKey(defaultsKey);
                // Closing the parent handles only after the children keeps the reverse order of
                // opening.
                RegistryUtility.RegCloseKey(applicationKey);
                RegistryUtility.RegCloseKey(manufacturerKey);
                RegistryUtility.RegCloseKey(softwareKey);
            }
            else
            {
                // Passing true opens the key writable, which the CreateSubKey and SetValue calls
                // below need.
                RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
                RegistryKey manufacturerKey = GetManufacturerKey(softwareKey);
                RegistryKey applicationKey = GetApplicationKey(manufacturerKey);
                // This is the same Defaults subkey that the handle branch creates with
                // RegCreateSubKeyHandle.
                RegistryKey defaultsKey =  applicationKey.CreateSubKey("Defaults");

                // With RegistryValueKind.DWord the int is stored as a 32-bit value, matching the
                // handle branch.
                applicationKey.SetValue(
                    "Enable Preprocessing",
                    0,
                    RegistryValueKind.DWord
                );

                applicationKey.SetValue(
                    "Preprocessing Application",
                    "",
                    RegistryValueKind.String
                );

                applicationKey.SetValue(
                    "Message ID",
                    32768,
                    RegistryValueKind.DWord
                );

                applicationKey.SetValue(
                    "EMF: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                applicationKey.SetValue(
                    "PDF: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                applicationKey.SetValue(
                    "TXT: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                applicationKey.SetValue(
                    "REDIRECT: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                applicationKey.SetValue(
                    "Agent: Hide page",
                    1,
                    RegistryValueKind.DWord
                );

                defaultsKey.SetValue(
                    "EMF: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                defaultsKey.SetValue(
                    "PDF: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                defaultsKey.SetValue(
                    "TXT: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                defaultsKey.SetValue(
                    "REDIRECT: Enabled",
                    0,
                    RegistryValueKind.DWord
                );

                defaultsKey.SetValue(
                    "BMP: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                defaultsKey.SetValue(
                    "TIFF: Enabled",
                    1,
                    RegistryValueKind.DWord
                );

                defaultsKey.SetValue(
                    "TIFF: Bits per pixel",
                    1,
                    RegistryValueKind.DWord
                );

                defaultsKey.SetValue(
                    "TIFF: Compression",
                    4,
                    RegistryValueKind.DWord
                );

                defaultsKey.SetValue(
                    "TIFF: Multipage",
                    1,
                    RegistryValueKind.DWord
                );

                // Keys are closed child first, in the same order as the handle branch.
                defaultsKey.Close();
                applicationKey.Close();
                manufacturerKey.Close();
                softwareKey.Close();
            }

            // Runs after the defaults are written, so an override can replace any of them.
            OnAfterInstallInternal(savedState);

            // /Q is passed to setupdrv, and WaitForExit blocks until it ends, so the service
            // installer never starts while driver setup is still running.
            ProcessStartInfo startInfo = new ProcessStartInfo(setupdrv);
            startInfo.WorkingDirectory = drvDir;
            startInfo.Arguments = "/Q";

            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }

            // The 64-bit service installer is used whenever it is present in the install folder,
            // whatever the system's bitness.
            if (File.Exists(srvinst64))
            {
                // The same rule as on uninstall: the 64-bit tool wins whenever its file exists.
                startInfo = new ProcessStartInfo(srvinst64);
            }
            else
            {
                startInfo = new ProcessStartInfo(srvinst);
            }
            // The service installer runs from the install folder with the "install" argument.
            startInfo.WorkingDirectory = targetDir;
            startInfo.Arguments = "install";

            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Empty hook for derived installers. It receives the same savedState as OnAfterInstall and
        /// runs after the defaults are written but before driver setup.
        /// </summary>
        protected virtual void OnAfterInstallInternal(IDictionary savedState)
        {
        }

        /// <summary>
        /// Reverses installation: the service is removed first, then the driver with /U, then the
        /// registry data.
        /// </summary>
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            // The paths are built exactly as on install, so TARGETDIR must be present here too.
            string targetDir = PathExtensions.PreparePath(Context.Parameters["TARGETDIR"]);
            string drvDir = PathExtensions.CombineSafe(targetDir, "Driver");

            string srvinst = PathExtensions.CombineSafe(targetDir, "srvinst.exe");
            string srvinst64 = PathExtensions.CombineSafe(targetDir, "srvinst_x64.exe");
            string setupdrv = PathExtensions.CombineSafe(drvDir, "setupdrv.exe");

            ProcessStartInfo startInfo;

            // The same tool is chosen as on install, so the service is removed by the installer
            // that added it.
            if (File.Exists(srvinst64))
            {
                startInfo = new ProcessStartInfo(srvinst64);
            }
            else
            {
                startInfo = new ProcessStartInfo(srvinst);
            }
            // Here the service tool runs with the Driver folder as its working directory, not the
            // install folder used on install.
            startInfo.WorkingDirectory = drvDir;
            startInfo.Arguments = "uninstall";

            // The service removal is waited for before the driver removal starts.
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }

            // setupdrv runs again from the Driver folder, this time with /U.
            startInfo = new ProcessStartInfo(setupdrv);
            startInfo.WorkingDirectory = drvDir;
            startInfo.Arguments = "/U";

            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }

            // Registry cleanup is best effort. Any exception is swallowed so uninstall still
            // reaches base.OnBeforeUninstall.
            if (WowCommon.Is64BitOperatingSystem)
            {
                // try to remove registry data
                try
                {
                    // The handles are reopened through the same virtual getters used on install;
                    // since those calls create keys, a missing key is made here only to be
                    // deleted.
                    nuint softwareKey = RegistryUtility.RegGetKeyHandle("Software");
                    nuint manufacturerKey = GetManufacturerKey(softwareKey);
                    nuint applicationKey = GetApplicationKey(manufacturerKey);

                    // Defaults is removed before the application key it sits under.
                    RegistryUtility.RegDeleteSubKey(applicationKey, "Defaults");
                    // An empty subkey name deletes the key that the handle names, whatever name an
                    // overridden GetApplicationKey gave it.
                    RegistryUtility.RegDeleteSubKey(applicationKey, "");
                    RegistryUtility.RegCloseKey(applicationKey);

                    // The manufacturer handle is closed before that key is deleted through
                    // softwareKey.
                    RegistryUtility.RegCloseKey(manufacturerKey);

                    // The manufacturer key is deleted by this literal name, not by any name an
                    // overridden GetManufacturerKey returns.
                    RegistryUtility.RegDeleteSubKey(softwareKey, "Norroza Technologies");
                    RegistryUtility.RegCloseKey(softwareKey);
                }
                catch
                {
                }
            }
            else
            {
                // This call sits before the try, so an exception from it is not caught by the
                // empty catch below.
                RegistryKey software = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);

                // try to remove registry data
                try
                {
                    // CreateSubKey recreates a missing key, so this returns a key even after a
                    // partial install.
                    RegistryKey manufacturer = GetManufacturerKey(software);
                    // If an override returns null, the application subtree is left alone and only
                    // software is closed.
                    if (manufacturer != null)
                    {
                        RegistryKey application = GetApplicationKey(manufacturer);
                        // The name is read from the opened key so that an overridden
                        // GetApplicationKey is honoured. For example,
                        // "HKEY_LOCAL_MACHINE\SOFTWARE\Norroza Technologies\Norroza Capture"
                        // yields "Norroza Capture". Only this subtree is deleted; the
                        // manufacturer key stays.
                        string applicationName = application.Name.Substring(application.Name.LastIndexOf('\\') + 1);
                        // The application key is closed before DeleteSubKeyTree removes it through
                        // its parent.
                        application.Close();
                        manufacturer.DeleteSubKeyTree(applicationName);
                        manufacturer.Close();
                    }
                    software.Close();
                }
                catch
                {
                }
            }

            // Called last, after both tools have run and whether or not the registry cleanup
            // succeeded.
            base.OnBeforeUninstall(savedState);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The container from InitializeComponent is disposed only on the disposing path, then the
        /// base Installer cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Created by InitializeComponent and released in Dispose; the shown code never adds
        /// anything to it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion
    }
}
