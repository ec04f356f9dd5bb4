/*
 * Runs BarracudaInstaller's install or uninstall from a command line: each NAME=VALUE argument
 * becomes a parameter of a fresh InstallContext, and a single state dictionary is passed to
 * Install, Commit and Rollback. The exit code is 2 for bad usage, 1 when the chosen action throws
 * and 0 on success.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using barracudaInstaller;

namespace setup
{
    /// <summary>
    /// Does the setup's part for the installer custom action: hands it the parameters as typed and
    /// calls Install then Commit (Rollback when Install throws), or Uninstall.
    /// Usage: setup install [PRODUCTKEY=...] [NAME=...] [ORGANIZATION=...] | setup uninstall
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || (args[0] != "install" && args[0] != "uninstall"))
            {
                Console.Error.WriteLine("usage: setup install [PRODUCTKEY=...] [NAME=...] [ORGANIZATION=...] | setup uninstall");
                return 2;
            }
            BarracudaInstaller installer = new BarracudaInstaller();
            installer.Context = new InstallContext();
            for (int i = 1; i < args.Length; i++)
            {
                // IndexOf gives -1 when there is no '=' and 0 for an empty name such as "=x", and
                // both are refused. A value may be empty ("NAME=" gives ""), and a name given
                // twice keeps its last value.
                int equals = args[i].IndexOf('=');
                if (equals <= 0)
                {
                    Console.Error.WriteLine("not a parameter: " + args[i]);
                    return 2;
                }
                installer.Context.Parameters[args[i].Substring(0, equals)] = args[i].Substring(equals + 1);
            }
            // Install, Commit and Rollback all get this same dictionary, so each sees what the
            // earlier step put into it.
            IDictionary state = new Hashtable();
            try
            {
                if (args[0] == "install")
                {
                    try
                    {
                        installer.Install(state);
                    }
                    catch
                    {
                        installer.Rollback(state);
                        Console.Error.WriteLine("install rolled back");
                        // Rethrown so that the outer catch reports the failure and returns 1.
                        throw;
                    }
                    installer.Commit(state);
                }
                else
                {
                    installer.Uninstall(state);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(args[0] + " failed: " + e.Message);
                return 1;
            }
            Console.WriteLine(args[0] + " succeeded");
            return 0;
        }
    }
}
