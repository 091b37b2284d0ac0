using Microsoft.Win32;
using System;
using System.Collections;
using System.Configuration.Install;
using Xunit;

namespace RegistyTools.Tests
{
    /// <summary>
    /// Runs Installer1 against release keys made under a product name of its own, which is deleted
    /// afterwards (with Software\Autodesk when the tests made that too). A supported release and a
    /// context always exist, so Installer1 never reaches its message box.
    /// </summary>
    public class Installer1Tests : IDisposable
    {
        private const string Product = @"Software\Autodesk\AutoCAD\RegistyToolsTests";
        private const string Supported = Product + @"\ACAD-9001:409";
        private const string Unsupported = Product + @"\ACAD-1234:409";

        private readonly bool madeAutodesk = Registry.CurrentUser.OpenSubKey(@"Software\Autodesk") == null;

        public Installer1Tests()
        {
            Registry.CurrentUser.CreateSubKey(Supported).Close();
            Registry.CurrentUser.CreateSubKey(Unsupported).Close();
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(madeAutodesk ? @"Software\Autodesk" : Product, false);
        }

        [Fact]
        public void CommitRegistersTheLibraryUnderSupportedReleasesOnly()
        {
            // As the setup host does: one saved state through Install and Commit.
            Installer1 installer = NewInstaller();
            Hashtable state = new Hashtable();
            installer.Install(state);
            installer.Commit(state);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Supported + @"\Applications\ComputationalCAD"))
            {
                Assert.Equal("Computational geometry for AutoCAD", key.GetValue("DESCRIPTION"));
                Assert.Equal(2, key.GetValue("LOADCTRLS"));
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("LOADCTRLS"));
                Assert.Equal(1, key.GetValue("MANAGED"));
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("MANAGED"));
                Assert.Equal("/opt/ComputationalCAD/valtenia.ComputationalCAD.dll", key.GetValue("LOADER"));
                Assert.Equal("TRUE", key.GetValue("EXECUTEMENULOADER"));
            }
            Assert.Null(Registry.CurrentUser.OpenSubKey(Unsupported + @"\Applications"));
        }

        [Fact]
        public void UninstallRemovesTheRegistration()
        {
            Registry.CurrentUser.CreateSubKey(Supported + @"\Applications\ComputationalCAD").Close();

            NewInstaller().Uninstall(new Hashtable());

            Assert.Null(Registry.CurrentUser.OpenSubKey(Supported + @"\Applications\ComputationalCAD"));
        }

        /// <summary>
        /// "targ" is set directly because Mono's InstallContext lower-cases a "name=value" argument's value.
        /// </summary>
        private static Installer1 NewInstaller()
        {
            Installer1 installer = new Installer1();
            installer.Context = new InstallContext(null, new string[0]);
            installer.Context.Parameters["targ"] = "/opt/ComputationalCAD/";
            return installer;
        }
    }
}
