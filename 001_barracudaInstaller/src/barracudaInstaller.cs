/*
 * Custom installer action that, at install time, reads product key, name and organization
 * parameters from the install context and fetches a network timestamp. It then either records a
 * valid product key under HKLM or writes a blank key and starts the evaluation clock. The
 * evaluation clock is a first-install timestamp stored through a registry helper and written only
 * when none exists yet, so reinstalling keeps the original date. Uninstall deletes the product key
 * subkey. Each of the four install-phase overrides rejects a null savedState with a message box
 * and an InstallException before calling the base step.
 */
using Microsoft.Win32;
using NLog;
using barracudalib.utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;

namespace barracudaInstaller
{
	/// <summary>
	/// RunInstaller(true) lets installer tools that scan the assembly find and run this class.
	/// </summary>
	[RunInstaller(true)]
	public class BarracudaInstaller : Installer
	{
    //*****************************************************************************
		public BarracudaInstaller()
    {
      BarracudaInstaller.log.Debug("Initialized musicfone-Installer");
      // InitializeComponent is empty, so construction only writes the log line.
      this.InitializeComponent();
    }
    //*****************************************************************************
    public override void Commit(IDictionary savedState)
    {
      // Commit, Install, Rollback and Uninstall share this guard, so a missing state dictionary
      // stops the run before any base bookkeeping happens.
      if (savedState == null)
      {
        MessageBox.Show(string.Format("{0} : savedState = null!", "Commit"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        throw new InstallException("Installation error");
      }
      base.Commit(savedState);
    }
    //******************************************************************
    public override void Install(IDictionary savedState)
    {
      if (savedState == null)
      {
        MessageBox.Show(string.Format("{0} : savedState = null!", "Install"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        throw new InstallException("Installation error");
      }
      // The base step runs first so child installers and the base bookkeeping in savedState are
      // done before the product key work starts.
      base.Install(savedState);
      BarracudaInstaller.log.Debug("Installing musicfone");
      try
      {
        // A parameter absent from the context comes back as null, which the check before the key
        // validation treats like an empty key.
        string s = base.Context.Parameters["PRODUCTKEY"];
        string name = base.Context.Parameters["NAME"];
        string organization = base.Context.Parameters["ORGANIZATION"];
        NTPClient ntpClient = new barracudalib.utils.NTPClient(this.TIME_SERVER);
        // Connect must run before ReferenceTimestamp is read. The time is fetched even when a
        // valid key will skip the evaluation path, so a failed connection fails the whole install
        // through the catch below.
        ntpClient.Connect(false);
        DateTime now = ntpClient.ReferenceTimestamp;
        // Outcomes: a non-empty valid key is stored; a non-empty invalid key stores a single space
        // and starts the clock; a null or empty key starts the clock and writes no key value.
        if (s != null && s != string.Empty)
        {
          barracudalib.utils.KeyValidator keyValidator = new barracudalib.utils.KeyValidator(this.KEY_PATTERN, s);
          if (keyValidator.IsValid())
          {
            this.StoreProductKeyInRegistry(s);
          }
          else
          {
            // Writing a space replaces any key value left behind by an earlier install.
            this.StoreProductKeyInRegistry(" ");
            VerifyInstallationTime(now);
          }
        }
        else
        {
          VerifyInstallationTime(now);
        }
        BarracudaInstaller.log.Debug("Finished installing musicfone");
      }
      catch (Exception e)
      {
        BarracudaInstaller.log.ErrorException(e.Message, e);
				MessageBox.Show(e.Message + "\r\n" + e.StackTrace, "An error occurred", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        // An InstallException thrown inside VerifyInstallationTime also lands here, so the user
        // sees a second message box and the exception is wrapped again.
        throw new InstallException("An error occurred while installing musicfone.", e);
      }
    }
    //******************************************************************
    private void VerifyInstallationTime(DateTime now) {
      try
      {
        TimeTool timeTool = new barracudalib.utils.TimeTool(TimeSpan.FromDays(this.EVALUATION_PERIOD), this.TIME_SERVER);
        double remainingDays = timeTool.RemainingDays;
         RegistryUtil registry = new barracudalib.utils.RegistryUtil(REG_KEY, REG_KEY_VALUE_NAME);
        // DateTime.MinValue marks "nothing stored", so only the first install records now;
        // installed on day 1 and reinstalled on day 20, the stored date stays day 1.
        if (registry.GetInstallationTime().Equals(DateTime.MinValue))
        {
          registry.SetInstallationTime(now);
        }
        else
        {
          DateTime installationTime = registry.GetInstallationTime();
        }
      }
      catch (Exception exception)
      {
        log.ErrorException(exception.Message, exception);
				MessageBox.Show(exception.Message + "\r\n" + exception.StackTrace, "An error occurred", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        throw new InstallException("An error occurred while installing Musicfone.", exception);
      }
    }

    //******************************************************************
    public override void Rollback(IDictionary savedState)
    {
      if (savedState == null)
      {
        MessageBox.Show(string.Format("{0} : savedState = null!", "Rollback"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        throw new InstallException("Installation error");
      }
      base.Rollback(savedState);
    }
    //******************************************************************
    public override void Uninstall(IDictionary savedState)
    {
      if (savedState == null)
      {
        MessageBox.Show(string.Format("{0} : savedState = null!", "Uninstall"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        throw new InstallException("Installation error");
      }
      base.Uninstall(savedState);
      try
      {
        this.RemoveProductKeyFromRegistry();
      }
      catch (Exception e)
      {
        BarracudaInstaller.log.ErrorException(e.Message, e);
        throw new InstallException("An error occurred while uninstalling Musicfone", e);
      }
    }
    //******************************************************************
    private void StoreProductKeyInRegistry(string productKey)
    {
      RegistryKey registryKey = (RegistryKey)null;
      try
      {
        // CreateSubKey opens the key if present or creates the whole path, which needs write
        // access to HKLM.
        registryKey = Registry.LocalMachine.CreateSubKey("Software\\brarivel GmbH\\musicfone\\");
        registryKey.SetValue("ProductKey", (object)productKey, RegistryValueKind.String);
      }
      catch (Exception e)
      {
        BarracudaInstaller.log.ErrorException(e.Message, e);
        throw e;
      }
      finally
      {
        // Closing in finally releases the handle even when SetValue throws.
        if (registryKey != null)
          registryKey.Close();
      }
    }
    //******************************************************************
    private void RemoveProductKeyFromRegistry()
    {
      try
      {
        RegistryKey registryKey = Registry.LocalMachine.CreateSubKey("Software\\brarivel GmbH");
        // Passing false means an already missing subkey does not throw, so repeated uninstalls
        // succeed; the call still throws if the subkey has subkeys of its own.
        registryKey.DeleteSubKey("musicfone", false);
      }
      catch (Exception e)
      {
        BarracudaInstaller.log.ErrorException(e.Message, e);
				MessageBox.Show(e.Message + "\r\n" + e.StackTrace, "An error occurred", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        throw e;
      }
    }

    //******************************************************************
    protected override void Dispose(bool disposing)
    {
      // components stays null unless something assigns it, so this check lets Dispose skip it.
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    //******************************************************************
    private void InitializeComponent()
    {
    }

    /// <summary>
    /// Length of the evaluation in days, turned into a TimeSpan by TimeSpan.FromDays.
    /// </summary>
    private readonly double EVALUATION_PERIOD = 31;
    private readonly string KEY_PATTERN = "^#%%-?^^?-^???-%%%%-%##%";
    /// <summary>
    /// Registry location and value name that VerifyInstallationTime hands to RegistryUtil for
    /// reading and writing the first-install time.
    /// </summary>
    private readonly string REG_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\iTunes.exe";
    private readonly string REG_KEY_VALUE_NAME = "0x660840";
    private readonly string TIME_SERVER = "ptbtime1.ptb.de";
    private static NLog.Logger log = LogManager.GetLogger("installer");
    private IContainer components;

	}
}
