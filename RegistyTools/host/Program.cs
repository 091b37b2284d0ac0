// The setup host's part: what the Windows setup program does with the custom action. It creates
// Installer1 with the "targ" parameter and calls its steps. Mono's installutil cannot host it.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;

namespace RegistyTools.Host
{
    /// <summary>
    /// Runs Installer1 as a setup program would: install then commit, or uninstall.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// "install DIR" registers DIR as the library's folder; "uninstall" removes the registration.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "install")
            {
                // The value of "targ" is joined straight to the file name, so it ends in a separator.
                string targ = args[1].EndsWith(Path.DirectorySeparatorChar.ToString()) ? args[1] : args[1] + Path.DirectorySeparatorChar;
                Installer1 installer = NewInstaller();
                // Set directly: Mono's InstallContext lower-cases the value of a "name=value" argument.
                installer.Context.Parameters["targ"] = targ;
                Hashtable state = new Hashtable();
                try
                {
                    installer.Install(state);
                }
                catch
                {
                    installer.Rollback(state);
                    throw;
                }
                installer.Commit(state);
                return 0;
            }
            if (args.Length == 1 && args[0] == "uninstall")
            {
                NewInstaller().Uninstall(new Hashtable());
                return 0;
            }
            Console.Error.WriteLine("usage: SetupHost.exe install DIR | uninstall");
            return 2;
        }

        /// <summary>
        /// Installer1 reads its parameters from the context, so one is always set.
        /// </summary>
        private static Installer1 NewInstaller()
        {
            Installer1 installer = new Installer1();
            installer.Context = new InstallContext(null, new string[0]);
            return installer;
        }
    }
}
