/*
 * Registers a managed AutoCAD demand-loading entry for every matching AutoCAD release found under
 * the current user's registry hive, and removes that entry again on uninstall or rollback. Commit,
 * Uninstall and Rollback all call GetSupportedProductKeys, which descends two levels below
 * Software\Autodesk\AutoCAD. It keeps the release keys whose names pass IsSupportedVersion and
 * returns them open. Commit uses KeyExists to decide whether an Applications key must be created
 * first. Errors inside each action's try block are shown in a message box and not rethrown.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Windows.Forms;

namespace RegistyTools
{
    /// <summary>
    /// The attribute marks this class so that installer tooling discovers it and runs its
    /// overrides.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        public Installer1()
        {
            InitializeComponent();
        }

        public override void Uninstall(IDictionary savedState)
        {
            // The base action runs first, so the cleanup below still runs even when no
            // ComputationalCAD key exists, because DeleteSubKey with false does not throw for a
            // missing key.
            base.Uninstall(savedState);
            try
            {
                // The keys are requested writable because OpenSubKey with true below needs write
                // access to delete a child.
                List<RegistryKey> productKeys = GetSupportedProductKeys(true);

                for (int i = 0; i < productKeys.Count; i++)
                    if (productKeys[i].OpenSubKey("Applications", true) is RegistryKey keyM)
                        keyM.DeleteSubKey("ComputationalCAD", false);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error deleting demand loading registry entries:" + Environment.NewLine + e.Message);
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            // The cleanup is the same as in Uninstall, so a failed install leaves no
            // ComputationalCAD entry behind.
            base.Rollback(savedState);
            try
            {
                List<RegistryKey> productKeys = GetSupportedProductKeys(true);

                for (int i = 0; i < productKeys.Count; i++)
                    if (productKeys[i].OpenSubKey("Applications", true) is RegistryKey keyM)
                        keyM.DeleteSubKey("ComputationalCAD", false);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error deleting demand loading registry entries:" + Environment.NewLine + e.Message);
            }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            try
            {
                List<RegistryKey> productKeys = GetSupportedProductKeys(true);
                // The throw is caught by the catch below, so finding no matching release only
                // shows a message and does not fail the commit.
                if (productKeys.Count == 0)
                    throw new InvalidOperationException("No supported AutoCAD product found.");

                for (int i = 0; i < productKeys.Count; i++)
                {
                    // ToString gives the full key name, starting with HKEY_CURRENT_USER\, which
                    // KeyExists strips before it opens the key.
                    if (!KeyExists(productKeys[i].ToString() + "\\Applications"))
                        productKeys[i].CreateSubKey("Applications");

                    RegistryKey keyM = productKeys[i].OpenSubKey("Applications", true);
                    // The old entry is deleted before it is recreated, so values left by an
                    // earlier install are discarded and not merged.
                    keyM.DeleteSubKey("ComputationalCAD", false);
                    keyM.CreateSubKey("ComputationalCAD");

                    keyM = keyM.OpenSubKey("ComputationalCAD", true);
                    keyM.SetValue("DESCRIPTION", "Computational geometry for AutoCAD", RegistryValueKind.String);
                    keyM.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                    keyM.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                    // The targ parameter is joined to the file name with no separator added, so
                    // its value must already end with one.
                    keyM.SetValue("LOADER", Context.Parameters["targ"] + "valtenia.ComputationalCAD.dll", RegistryValueKind.String);
                    keyM.SetValue("EXECUTEMENULOADER", @"TRUE", RegistryValueKind.String);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error creating demand loading registry entries:" + Environment.NewLine + e.Message);
            }
        }


        /// <summary>
        /// Each entry is matched as a substring of a release key name, ignoring case, so a release key
        /// is accepted when its name contains any of these strings, including the trailing colon.
        /// </summary>
        private static string[] supportedVersions = new string[]
            {
                "ACAD-A000:",
                "ACAD-A001:",
                "ACAD-A002:",
                "ACAD-A005:",
                "ACAD-9000:",
                "ACAD-9001:",
                "ACAD-9002:",
                "ACAD-9005:",
                "ACAD-8000:",
                "ACAD-8001:",
                "ACAD-8002:",
                "ACAD-8005:",
                "ACAD-7000:",
                "ACAD-7001:",
                "ACAD-7002:",
                "ACAD-7005:",
                "ACAD-6000:",
                "ACAD-6001:",
                "ACAD-6002:",
                "ACAD-6005:",
                "ACAD-5000:",
                "ACAD-5001:",
                "ACAD-5002:",
                "ACAD-5005:"
            };
        /// <summary>
        /// Returns the release keys still open and leaves closing them to the caller. It closes the
        /// root key and each product key it opened. Any failure, such as a missing AutoCAD key,
        /// which makes GetSubKeyNames fail on null, is rethrown as a plain Exception carrying only
        /// the inner message.
        /// </summary>
        private static List<RegistryKey> GetSupportedProductKeys(bool writable)
        {
            try
            {
                List<RegistryKey> productKeys = new List<RegistryKey>();

                RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\AutoCAD", writable);

                string[] productKeyNames = currentUserKey.GetSubKeyNames();

                for (int i = 0; i < productKeyNames.Length; i++)
                {
                    RegistryKey productKey = currentUserKey.OpenSubKey(productKeyNames[i], writable);

                    string[] versionKeyNames = productKey.GetSubKeyNames();

                    for (int j = 0; j < versionKeyNames.Length; j++)
                        if (IsSupportedVersion(versionKeyNames[j]))
                            productKeys.Add(productKey.OpenSubKey(versionKeyNames[j], writable));
                    productKey.Close();
                }

                currentUserKey.Close();
                return productKeys;
            }
            catch(Exception e)
            {
                throw new Exception("Can not retrieve supported AutoCAD product keys:" + Environment.NewLine
                    + e.Message);
            }
        }

        /// <summary>
        /// For example, "HKEY_CURRENT_USER\Software\A" becomes "Software\A" and is opened under
        /// Registry.CurrentUser. A null result means the key is absent.
        /// </summary>
        private static bool KeyExists(string key)
        {
            string registryRUSER = @"HKEY_CURRENT_USER\";
            if (key.Contains(registryRUSER))
                key = key.Replace(registryRUSER, "");

            RegistryKey rKey = Registry.CurrentUser.OpenSubKey(key);
            if (rKey == null) return false;
            rKey.Close();
            return true;

        }

        /// <summary>
        /// This is a linear scan that returns true on the first entry contained anywhere in the
        /// name. For example, "ACAD-5001:409" contains "ACAD-5001:" and passes, while "ACAD-5001"
        /// without the colon matches no entry.
        /// </summary>
        private static bool IsSupportedVersion(string registryKey)
        {
            for (int i = 0; i < supportedVersions.Length; i++)
                if (registryKey.IndexOf(supportedVersions[i], StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;

            return false;
        }

        #region Component Designer generated code
        /// <summary>  
        /// Required method for Designer support - do not modify  
        /// the contents of this method with the code editor.  
        /// </summary>  
        private System.ComponentModel.IContainer components = null;

        /// <summary>  
        /// Clean up any resources being used.  
        /// </summary>  
        /// <param name="disposing"></param>  
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not from a finalizer
            // pass.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
