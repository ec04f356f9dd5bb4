using System;
using System.Text;
using Microsoft.Win32;

namespace barracudalib.utils
{
    /// <summary>
    /// This utility class helps accessing the Windows registry.
    /// </summary>
    public sealed class RegistryUtil
    {
        private string key;
        private string valueName;

        /// <summary>
        /// Creates a new RegistryUtil with default key and value
        /// </summary>
        public RegistryUtil()
        {
            // By default the value is stored under the iTunes App Paths key in HKLM, so writing
            // needs rights to change HKLM.
            this.key = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\iTunes.exe";
            this.valueName = "0x660840";
        }
            
        /// <summary>
        /// Creates the RegistryUtil with given key and value
        /// </summary>
        /// <param name="key">The registry key path</param>
        /// <param name="valueName">The value name of the value</param>
        public RegistryUtil(string key, string valueName)
        {
            this.key = key;
            this.valueName = valueName;
        }

        /// <summary>
        /// Sets the installation time in the registry
        /// </summary>
        /// <param name="installTime">The installation time</param>
        public void SetInstallationTime(DateTime installTime)
        {
            RegistryKey rk = null;
            try
            {
                // Opened writable. If the key is missing it is created below, and a null result
                // from the creation counts as a write failure.
                rk = Registry.LocalMachine.OpenSubKey(key, true);

                if (rk == null)
                {
                    rk = Registry.LocalMachine.CreateSubKey(key);
                    if (rk == null)
                    {
                        throw new System.Security.SecurityException("Unable to write registry!");
                    }
                }

                // Stored as the 8-byte DateTime.ToBinary form, so the Kind is kept and
                // GetInstallationTime can restore the value exactly.
                byte[] value = BitConverter.GetBytes(installTime.ToBinary());
                rk.SetValue(valueName, value, RegistryValueKind.Binary);
                // Flush forces the value to be written to the registry before the key is closed.
                rk.Flush();
            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                // The key is closed whether or not the write succeeded.
                if (rk != null) rk.Close();
            }
        }

        /// <summary>
        /// Reads the installation time from the registry
        /// </summary>
        /// <returns>The installation time</returns>
        public DateTime GetInstallationTime()
        {
            // Opened read-only. A missing key, like a missing value, means no installation time
            // has been recorded.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(key);
            if (rk == null) return DateTime.MinValue;
            DateTime installTime = DateTime.MinValue;
            try
            {
                // A missing value yields null; a value stored with another type makes the cast
                // throw.
                byte[] installTimeBytes = (byte[])rk.GetValue(valueName, null);

                if (installTimeBytes == null)
                {
                    // DateTime.MinValue means no installation time has been recorded; the finally
                    // block still closes the key.
                    return DateTime.MinValue;
                }
                // Reads the first 8 bytes, which matches the layout written by
                // SetInstallationTime.
                long l = BitConverter.ToInt64(installTimeBytes, 0);

                installTime = DateTime.FromBinary(l);
            }
            catch
            {
                throw;
            }
            finally
            {
                rk.Close();
            }
            return installTime;
        }
    }
}
