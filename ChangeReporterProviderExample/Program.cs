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
        private static readonly string[] ProviderAssemblies = { "EllaVan.ExchangeChangeReporterProvider" };

        [STAThread]
        public static int Main(string[] args)
        {
            string store = args.Length > 0 && !args[0].StartsWith("-") ? args[0] : Path.Combine(Path.GetTempPath(), "crp-example");
            int seconds = 0;
            int at = Array.IndexOf(args, "-seconds");
            if (at >= 0 && at + 1 < args.Length)
                seconds = int.Parse(args[at + 1]);

            Application.EnableVisualStyles();
            List<Form> windows = new List<Form>();
            foreach (string assemblyName in ProviderAssemblies)
            {
                IChangeReporterProviderInterfaces provider = LoadProvider(assemblyName);
                Console.WriteLine("Provider {0}: {1}", provider.ProviderType.ProviderName, provider.ProviderType.ProviderDisplayName);
                ProviderReference reference = CreateReference(provider, store);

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
                ((ISessionControl)sessionControl).Initialize(reference, Session(provider, "Run 2", 0), Session(provider, "Run 1", -1));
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
        public static ProviderReference CreateReference(IChangeReporterProviderInterfaces provider, string store)
        {
            ChangeReporterConfigurator configurator = new ChangeReporterConfigurator();
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = store.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            configurator.Configuration.Settings.SMTPSettings.ServerName = "localhost";
            ManagedObject managedObject = new ManagedObject { Name = "example.local", DisplayName = "DC=example,DC=local" };
            ProviderReference reference = new ProviderReference(configurator, provider, managedObject) { ProviderOrder = (int)eSessionProvider.EXCR };
            configurator.MetaProviders[provider.ProviderType.ProviderName] = reference;
            reference.ProviderConfiguration =
                "<EXCRConfiguration><EnableProvider>true</EnableProvider><MailAddresses>" +
                "<MailAddress>admin@example.local</MailAddress><MailAddress>audit@example.local</MailAddress>" +
                "</MailAddresses></EXCRConfiguration>";
            return reference;
        }

        private static IChangeReporterSession Session(IChangeReporterProviderInterfaces provider, string name, int days)
        {
            return new one_session { Name = name, DateTimeGenerated = DateTime.Now.AddDays(days), Status = SessionStatus.Success, ManagedObjectType = provider.ProviderType.ManagedObjectTypeName, Provider = eSessionProvider.EXCR };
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
