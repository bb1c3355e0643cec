// The example's -sqlreports switch (156, SQL Report Viewer): attaches the SQL Report Viewer namespace
// extension to a console node, builds the report tree of the Exchange provider from its report folder
// (the .rdl files under Reports/<provider name> beside the program), expands it as the
// console would, and opens the root folder's view and the first report's view in windows. The report
// server is the reporting settings' address (this machine's by default, or -reportserver URL).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.SQLReportViewer;
using Microsoft.ManagementConsole;

namespace ChangeReporterProviderExample
{
    public static class SqlReportViewerExample
    {
        private static System.Threading.Timer exitTimer;

        public static int Run(string[] args, string store, int seconds)
        {
            // Errors the viewer shows in message boxes are also traced: print them. A message box waits for a
            // click that no one gives here, so with -seconds the process ends a few seconds after that time.
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
            if (seconds > 0)
                exitTimer = new System.Threading.Timer(delegate { Console.WriteLine("(ended after {0} s)", seconds + 5); Environment.Exit(0); }, null, (seconds + 5) * 1000, System.Threading.Timeout.Infinite);
            IChangeReporterProviderInterfaces provider = Program.LoadProvider("EllaVan.ExchangeChangeReporterProvider");
            ProviderReference reference = Program.CreateReference(provider, store);
            int at = Array.IndexOf(args, "-reportserver");
            if (at >= 0 && at + 1 < args.Length)
                reference.SQLReportingSettings.SRSReportServer = args[at + 1];
            Console.WriteLine("Report server: {0}", reference.SQLReportingSettings.SRSReportServer);
            Console.WriteLine("Report folder: {0}", Path.Combine(new ReportsManager(reference).BaseDirectory, reference.ProviderName));

            ScopeNode extended = new ScopeNode { DisplayName = "Change Reporter" };
            new SQLReportViewer().Attach(extended);
            Console.WriteLine("Extension node: {0}", string.Join(", ", extended.Children.Select(c => c.DisplayName)));

            NodeReportFolder root = new NodeReportFolder(reference.ProviderLicInfo, reference);
            root.Expand();
            Console.WriteLine("Report tree of {0}: {1} items", reference.ProviderName, root.Children.Count);
            foreach (ScopeNode child in root.Children)
                Console.WriteLine("  {0} ({1})", child.DisplayName, child.GetType().Name);

            List<Form> windows = new List<Form>();
            windows.Add(Show("Report folder " + reference.ProviderName, root));
            ScopeNode report = root.Children.FirstOrDefault(c => c.GetType().Name == "ReportNode");
            if (report != null)
                windows.Add(Show("Report " + report.DisplayName, report));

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

        /// <summary>Opens a node's default view in a window, as mmc.exe does when the node is selected.</summary>
        private static Form Show(string title, ScopeNode node)
        {
            FormViewDescription description = (FormViewDescription)node.ViewDescriptions[node.ViewDescriptions.DefaultIndex];
            FormView view = FormViewHost.Show(node, description.ViewType, description.ControlType);
            Console.WriteLine("View {0}: {1} in {2}", title, description.ViewType.Name, description.ControlType.Name);
            Form form = new Form { Text = title, Width = 900, Height = 700 };
            view.Control.Dock = DockStyle.Fill;
            form.Controls.Add(view.Control);
            return form;
        }
    }
}
