// Loads each change-reporter provider through its interfaces, as the Change Reporter console would,
// shows its wizard pages, console page (MMC form view) and session page in windows, and runs one of its
// actions: building its scheduled task (engine and command line) for a managed object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ADCRLib;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.WizardFramework;
using Microsoft.ManagementConsole;
using sessioninterfaces;

namespace ChangeReporterProviderExample
{
    public static class Program
    {
        /// <summary>The providers the example loads, by the name its -provider switch takes: assembly, session provider, configuration element.</summary>
        public static readonly string[][] Providers =
        {
            new[] { "Exchange", "EllaVan.ExchangeChangeReporterProvider", "EXCR", "EXCRConfiguration" },
            new[] { "GP", "EllaVan.GPChangeReporterProvider", "GPO", "GPCRConfiguration" },
            new[] { "ELM", "EllaVan.ELMChangeReporterProvider", "ELM", "ELMConfiguration" },
            new[] { "VMware", "EllaVan.VMI3ChangeReporterProvider", "VMI3", "VMICRConfiguration" },
            new[] { "FS", "EllaVan.FSChangeReporterProvider", "FS", "FSConfiguration" },
            new[] { "PEN", "EllaVan.PENProvider", "PEN_Provider", "PENConfiguration" },
            new[] { "AD", "EllaVan.ADChangeReporterProvider", "ADCR", "ADCRConfiguration" },
            new[] { "SQL", "EllaVan.SQLChangeReporterProvider", "SQL", "SQLConfiguration" },
            new[] { "SC", "EllaVan.SCChangeReporterProvider", "EllaVanAuditor", "SCConfiguration" }
        };

        [STAThread]
        public static int Main(string[] args)
        {
            string store = args.Length > 0 && !args[0].StartsWith("-") ? args[0] : Path.Combine(Path.GetTempPath(), "crp-example");
            int seconds = 0;
            int at = Array.IndexOf(args, "-seconds");
            if (at >= 0 && at + 1 < args.Length && !int.TryParse(args[at + 1], out seconds))
            {
                Console.Error.WriteLine("-seconds takes a whole number of seconds, not '{0}'", args[at + 1]);
                return 2;
            }

            if (Array.IndexOf(args, "-sqlreports") >= 0)
                return SqlReportViewerExample.Run(args, store, seconds);

            at = Array.IndexOf(args, "-provider");
            string name = at >= 0 && at + 1 < args.Length ? args[at + 1] : "Exchange";
            string[] entry = Providers.FirstOrDefault(p => string.Equals(p[0], name, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                Console.Error.WriteLine("Unknown provider '{0}'; known: {1}", name, string.Join(", ", Providers.Select(p => p[0])));
                return 2;
            }

            Application.EnableVisualStyles();
            List<Form> windows = new List<Form>();
            {
                IChangeReporterProviderInterfaces provider = LoadProvider(entry[1]);
                Console.WriteLine("Provider {0}: {1}", provider.ProviderType.ProviderName, provider.ProviderType.ProviderDisplayName);
                eSessionProvider sessionProvider = (eSessionProvider)Enum.Parse(typeof(eSessionProvider), entry[2]);
                ProviderReference reference = CreateReference(provider, store, sessionProvider, entry[3]);

                EllaVanLib.TaskScheduler.Task task = provider.Provider.ScheduleTask(reference);
                Console.WriteLine("Task '{0}': {1} {2}", task.Name, task.ApplicationName, task.Parameters);

                WizardSheet wizard = new WizardSheet { Text = provider.ProviderType.ProviderDisplayName + " wizard" };
                wizard.Pages.AddRange(provider.Provider.WizardPages(wizard, reference));
                wizard.Start();
                windows.Add(wizard);

                ScopeNode node = new ScopeNode { DisplayName = reference.ManagedObjectDisplayName, Tag = reference };
                FormView view = FormViewHost.Show(node, provider.Provider.ViewType, provider.Provider.FormType);
                windows.Add(Host(provider.ProviderType.ProviderDisplayName + " page", view.Control, 860, 700));

                UserControl sessionControl = provider.Provider.SessionControl;
                ((ISessionControl)sessionControl).Initialize(reference, Session(provider, sessionProvider, "Run 2", 0), Session(provider, sessionProvider, "Run 1", -1));
                windows.Add(Host(provider.ProviderType.ProviderDisplayName + " session", sessionControl, 860, 520));
            }

            int left = 0;
            foreach (Form window in windows)
            {
                window.StartPosition = FormStartPosition.Manual;
                window.Left = left;
                left += 120;
                window.Show();
            }
            if (seconds > 0)
            {
                Timer timer = new Timer { Interval = seconds * 1000 };
                timer.Tick += delegate { Application.Exit(); };
                timer.Start();
            }
            Application.Run(windows[0]);
            return 0;
        }

        /// <summary>The provider class of an assembly: the one that hands the console its interfaces.</summary>
        public static IChangeReporterProviderInterfaces LoadProvider(string assemblyName)
        {
            Assembly assembly = Assembly.Load(assemblyName);
            Type type = assembly.GetTypes().First(t => !t.IsAbstract && typeof(IChangeReporterProviderInterfaces).IsAssignableFrom(t));
            return (IChangeReporterProviderInterfaces)Activator.CreateInstance(type);
        }

        /// <summary>The console's side of the provider on a managed object "example.local" with two report recipients.</summary>
        public static ProviderReference CreateReference(IChangeReporterProviderInterfaces provider, string store, eSessionProvider sessionProvider = eSessionProvider.EXCR, string configurationElement = "EXCRConfiguration")
        {
            ChangeReporterConfigurator configurator = new ChangeReporterConfigurator();
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = store.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            configurator.Configuration.Settings.SMTPSettings.ServerName = "localhost";
            ManagedObject managedObject = new ManagedObject { Name = "example.local", DisplayName = "DC=example,DC=local" };
            ProviderReference reference = new ProviderReference(configurator, provider, managedObject) { ProviderOrder = (int)sessionProvider };
            configurator.MetaProviders[provider.ProviderType.ProviderName] = reference;
            reference.ProviderConfiguration =
                "<" + configurationElement + "><EnableProvider>true</EnableProvider><MailAddresses>" +
                "<MailAddress>admin@example.local</MailAddress><MailAddress>audit@example.local</MailAddress>" +
                "</MailAddresses></" + configurationElement + ">";
            return reference;
        }

        private static IChangeReporterSession Session(IChangeReporterProviderInterfaces provider, eSessionProvider sessionProvider, string name, int days)
        {
            // The ELM provider's session page shows its own sessions: the logs of each computer.
            if (sessionProvider == eSessionProvider.ELM)
                return new ELMLib.Session
                {
                    Name = name, DateTimeGenerated = DateTime.Now.AddDays(days), Status = SessionStatus.Success, ManagedObjectName = "example.local",
                    Computers =
                    {
                        new ELMLib.Computer { Name = "srv1.example.local", LogsList = { new ELMLib.LogStatusString { Name = "System", Status = SessionStatus.Success } } },
                        new ELMLib.Computer { Name = "srv2.example.local", LogsList = { new ELMLib.LogStatusString { Name = "Security", Status = SessionStatus.Errors, ErrorText = "Access is denied." } } }
                    }
                };
            // The Windows Server provider's session page shows its own sessions: the servers of the run.
            if (sessionProvider == eSessionProvider.EllaVanAuditor)
                return new SCMLib.Sessions.ServerSessionInfo
                {
                    Name = name, DateTimeGenerated = DateTime.Now.AddDays(days), Status = SessionStatus.CompletedWithWarnings,
                    Servers = { Computers =
                    {
                        new SCMLib.Sessions.ServerComputer { Name = "srv1.example.local", ScanStatus = SCMLib.Sessions.ServerScanStatus.ssSuccess, PathDump = "srv1.xml" },
                        new SCMLib.Sessions.ServerComputer { Name = "srv2.example.local", ScanStatus = SCMLib.Sessions.ServerScanStatus.ssWarning, ErrorText = "The audit policy is not set." }
                    } }
                };
            // The file-server provider's session page shows the servers of the run (its IComputerList).
            if (sessionProvider == eSessionProvider.FS)
                return new FSCRLib.OneSession
                {
                    Name = name, DateTimeGenerated = DateTime.Now.AddDays(days), Status = SessionStatus.Success, ManagedObjectType = provider.ProviderType.ManagedObjectTypeName,
                    ProviderInnerObject = new FSCRLib.CompList { ComputerList =
                    {
                        new FSCRLib.CompList.Computer { Name = "fs1.example.local", Status = SCMLib.Sessions.ServerScanStatus.ssSuccess, PathDump = "fs1.xml" },
                        new FSCRLib.CompList.Computer { Name = "fs2.example.local", Status = SCMLib.Sessions.ServerScanStatus.ssWarning, ErrorText = "Access is denied." }
                    } }
                };
            return new one_session { Name = name, DateTimeGenerated = DateTime.Now.AddDays(days), Status = SessionStatus.Success, ManagedObjectType = provider.ProviderType.ManagedObjectTypeName, Provider = sessionProvider };
        }

        private static Form Host(string title, Control control, int width, int height)
        {
            Form form = new Form { Text = title, Width = width, Height = height };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            return form;
        }
    }
}
