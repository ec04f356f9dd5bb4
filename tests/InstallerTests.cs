/*
 * Runs the installer in-process and checks what it leaves in HKLM: the trial start time, read back
 * through RegistryUtil, and the stored product key. RegistryTest clears both in its constructor
 * and again in Dispose, which xUnit calls after each test, so every test starts and ends with
 * nothing stored. The "registry" collection keeps such classes from running in parallel, because
 * they share machine-wide keys. Install builds an InstallContext from name/value pairs and calls
 * Install and then Commit with one state dictionary, the order an installer host uses.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using barracudaInstaller;
using barracudalib.utils;
using Microsoft.Win32;
using Xunit;

namespace barracuda.Tests
{
    /// <summary>
    /// Tests that write the trial start or the product key into HKLM run one at a time and remove
    /// what they wrote; each such class is in the collection "registry".
    /// </summary>
    public abstract class RegistryTest : IDisposable
    {
        internal const string PRODUCT_KEY = @"Software\brarivel GmbH\musicfone";
        /// <summary>
        /// Folder where Mono keeps the LocalMachine registry as files; one test reads a raw
        /// values.xml from below it.
        /// </summary>
        internal const string MONO_REGISTRY = "/etc/mono/registry/LocalMachine/";

        protected RegistryTest()
        {
            // Calling Dispose here removes anything left by an aborted earlier run, so each test
            // starts from an empty state.
            Dispose();
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Defaults.TEST_PERIOD_REG_KEY, true))
            {
                // Only the trial value is removed, and the key that holds it stays. Passing false
                // means a missing value does not throw.
                if (key != null) key.DeleteValue(Defaults.TEST_PERIOD_VALUE_NAME, false);
            }
            // false makes this a no-op when the product subtree is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(PRODUCT_KEY, false);
        }
    }

    [Collection("registry")]
    public class InstallerTests : RegistryTest
    {
        /// <summary>Does the setup's part as examples/setup does.</summary>
        private static void Install(params string[] parameters)
        {
            BarracudaInstaller installer = new BarracudaInstaller();
            installer.Context = new InstallContext();
            // Arguments are read as name/value pairs, e.g. ("PRODUCTKEY", "wrong") sets
            // Parameters["PRODUCTKEY"] = "wrong". With no arguments the context stays empty.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                installer.Context.Parameters[parameters[i]] = parameters[i + 1];
            }
            // Install and Commit get the same dictionary, so Commit sees whatever Install saved in
            // it.
            IDictionary state = new Hashtable();
            installer.Install(state);
            installer.Commit(state);
        }

        private static object StoredProductKey()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY))
            {
                // A missing key gives null, so tests can assert that no product key was written at
                // all.
                return key == null ? null : key.GetValue("ProductKey");
            }
        }

        [Fact]
        public void InstallWithoutKeyRecordsTheTrialStartAndAReinstallKeepsIt()
        {
            Install();
            DateTime first = new RegistryUtil().GetInstallationTime();
            // The server's reference timestamp, up to 64 seconds old (see ClockTests).
            Assert.InRange(first, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));
            Assert.Null(StoredProductKey());

            // A second install, this time with an empty key, must leave the recorded trial start
            // untouched.
            Install("PRODUCTKEY", "");
            Assert.Equal(first, new RegistryUtil().GetInstallationTime());
        }

        [Fact]
        public void InstallWithAnInvalidKeyStoresABlankKeyAndTheTrialStart()
        {
            Install("PRODUCTKEY", "A000-AAAA-AAAA-0000-0001", "NAME", "Jo", "ORGANIZATION", "Example");

            Assert.NotNull(StoredProductKey());
            // Mono's registry keeps the blank in its file but reads a value of blanks back as "".
            Assert.Contains("type=\"string\"> </value>", File.ReadAllText(MONO_REGISTRY + PRODUCT_KEY.ToLowerInvariant().Replace('\\', '/') + "/values.xml"));
            // DateTime.MinValue is how an absent installation time reads; see the last test.
            Assert.NotEqual(DateTime.MinValue, new RegistryUtil().GetInstallationTime());
        }

        [Fact]
        public void UninstallRemovesTheProductKeyAndKeepsTheTrialStart()
        {
            Install("PRODUCTKEY", "wrong");
            BarracudaInstaller installer = new BarracudaInstaller();
            installer.Context = new InstallContext();
            // A fresh installer with an empty context and state, so the uninstall depends on
            // nothing from Install.
            installer.Uninstall(new Hashtable());

            Assert.Null(Registry.LocalMachine.OpenSubKey(PRODUCT_KEY));
            Assert.NotEqual(DateTime.MinValue, new RegistryUtil().GetInstallationTime());
        }

        [Fact]
        public void AMissingKeyReadsAsNoInstallationTime()
        {
            // Points RegistryUtil at a key path that is never created, with an explicit value
            // name.
            Assert.Equal(DateTime.MinValue, new RegistryUtil(@"SOFTWARE\barracuda tests\missing", "0x660840").GetInstallationTime());
        }
    }
}
