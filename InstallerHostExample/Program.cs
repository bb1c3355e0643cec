// Does the host's part for the entries that Windows Installer or a COM caller loads, neither of which
// can be had here: one entry per run, chosen by its part number.
//   020  the setup's task upgrade: RenvatiaUpgrader.Upgrade(), then ScheduledTasksManager's task list.
//   091  the FSA upgrade custom action: Pleione.Upgrade(session, fromVersion) on the store that
//        ELLAVAN_AUDITCORE_DATA names.
//   146  an installer's NLog configuration (a file naming the "MsiLog" target) logging into the MSI
//        session that MsiLogTarget.SetCurrentSession was handed (-nosession: none was).
//   001  the AIC integration class, created by its CLSID and called through IEllavanIntegration as a
//        COM client would, with the given settings file laid beside its assembly as the installer does.
// The MSI log (the Session stand-in writes to Trace) and the setup's Trace output go to the console.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AccessInformationCenter.Ellavan;
using Ellavan.ADA.SetupOperations;
using Ellavan.FSA.ConfigSetupAction;
using Ellavan.Spa.Msi.Diagnostics.NLog;
using Microsoft.Deployment.WindowsInstaller;
using NLog;
using NLog.Config;

namespace InstallerHostExample
{
    public static class Program
    {
        /// <summary>The CLSID that registering AccessInformationCenter.Ellavan gives EllavanIntegration.</summary>
        public static readonly Guid EllavanIntegrationClsid = new Guid("f363d153-4bba-4ff9-aad5-8bf1b4765359");

        public static int Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            Trace.AutoFlush = true;
            switch (args.Length > 0 ? args[0] : "")
            {
                case "020": return Run020();
                case "091" when args.Length > 1: return Run091(args[1]);
                case "146" when args.Length > 1: return Run146(args[1], args.Contains("-nosession"));
                case "001": return Run001(args.Length > 1 ? args[1] : null);
                default:
                    Console.Error.WriteLine("Usage: InstallerHostExample 020 | 091 <fromVersion> | 146 <NLog config> [-nosession] | 001 [settings file]");
                    return 2;
            }
        }

        /// <summary>The setup calls the upgrader (it logs its own errors) and lists the scheduler's tasks.</summary>
        public static int Run020()
        {
            RenvatiaUpgrader.Upgrade();
            try
            {
                foreach (var task in new ScheduledTasksManager().GetAllTasks())
                    Console.WriteLine("Task: {0} ({1})", task.Path, task.Enabled ? "enabled" : "disabled");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Task list failed: {0}: {1}", e.GetType().Name, e.Message);
                return 1;
            }
        }

        /// <summary>A custom action that throws fails the install: the exception goes to the MSI log.</summary>
        public static int Run091(string fromVersion)
        {
            var session = new Session();
            try
            {
                Pleione.Upgrade(session, fromVersion);
                return 0;
            }
            catch (Exception e)
            {
                session.Log("Custom action Pleione.Upgrade failed: {0}: {1}", e.GetType().Name, e.Message);
                return 1;
            }
        }

        public static int Run146(string nlogConfig, bool noSession)
        {
            LogManager.Configuration = new XmlLoggingConfiguration(nlogConfig);
            MsiLogTarget.SetCurrentSession(noSession ? null : new Session());
            try
            {
                Logger logger = LogManager.GetLogger("Setup");
                logger.Info("Installing component {0}", "Ellavan.Spa.Services");
                logger.Warn("Service {0} was not running", "EllavanSpaService");
                LogManager.Flush();
            }
            finally
            {
                MsiLogTarget.SetCurrentSession(null);
                LogManager.Shutdown();
            }
            return 0;
        }

        /// <summary>
        /// Finds the class registered under the CLSID (as regasm records it: assembly and class), creates
        /// it, and calls it only through its COM-visible interfaces.
        /// </summary>
        public static int Run001(string settingsFile)
        {
            Assembly assembly = Assembly.Load("AccessInformationCenter.Ellavan");
            string installed = Path.Combine(Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath), "AccessInformationCenter.config");
            string original = File.ReadAllText(installed);
            if (settingsFile != null)
                File.Copy(settingsFile, installed, true);
            try
            {
                Type type = assembly.GetTypes().Single(t => t.IsClass && t.GetCustomAttribute<ComVisibleAttribute>()?.Value == true && t.GUID == EllavanIntegrationClsid);
                var integration = (IEllavanIntegration)Activator.CreateInstance(type);
                Console.WriteLine("GetVersion: {0}", integration.GetVersion() ?? "(null)");
                IEllavanDatabaseSettings db = integration.GetDatabaseConnection();
                if (db == null)
                    Console.WriteLine("GetDatabaseConnection: (null)");
                else
                    Console.WriteLine("GetDatabaseConnection: host {0}, instance {1}, database {2}, port {3}", db.HostName, db.InstanceName ?? "(none)", db.DatabaseName, db.Port);
                return 0;
            }
            finally
            {
                File.WriteAllText(installed, original);
            }
        }
    }
}
