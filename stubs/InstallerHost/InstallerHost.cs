// Stand-in for the setup's installer host, which runs the installer classes as custom actions;
// Mono's System.Configuration.Install does not run an installer's steps. Given /TARGETDIR=<folder>
// and an assembly (and /u to uninstall), it creates each installer type that the assembly marks
// [RunInstaller(true)], gives it that context and runs its steps as Installer.Install does:
// OnBeforeInstall, then OnAfterInstall; for uninstall OnBeforeUninstall, then OnAfterUninstall.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace Norroza.Stubs
{
    public static class InstallerHost
    {
        public static void Main(string[] args)
        {
            string[] steps = args.Contains("/u")
                ? new[] { "OnBeforeUninstall", "OnAfterUninstall" }
                : new[] { "OnBeforeInstall", "OnAfterInstall" };
            // Mono's InstallContext lower-cases the command line that it parses, folder names
            // included, so the parameter is handed on as it was given.
            string targetDir = args.First(arg => arg.StartsWith("/TARGETDIR=")).Substring("/TARGETDIR=".Length);

            foreach (Type type in Assembly.LoadFrom(args.Last()).GetTypes())
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (run == null || !run.RunInstaller)
                {
                    continue;
                }

                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = new InstallContext(null, new string[0]);
                installer.Context.Parameters["TARGETDIR"] = targetDir;
                IDictionary savedState = new Hashtable();
                foreach (string step in steps)
                {
                    typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { savedState });
                }
            }
        }
    }
}
