using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.SQLReportViewer;
using EllaVan.SQLReportViewer.Subscription;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 156 SQL Report Viewer: the report tree a provider's report folder gives (read as the console expands
    /// it) and the report server it is checked against (SOAP over HTTP to the configured address), and the
    /// subscription wizard's rule that reports in backup folders (marked by BackupReportsSetupAction) are
    /// not offered.
    /// </summary>
    [Collection("AuditCoreData")]
    public class P156SqlReportViewerTests : AuditCoreTestBase
    {
        private const string Rdl = "<Report xmlns=\"http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition\"><Body>{0}</Body></Report>";

        // The provider's report folder: Reports/<provider name> in the program folder.
        private static string ReportFolder(ProviderReference reference)
        {
            return Path.Combine(new ReportsManager(reference).BaseDirectory, reference.ProviderName);
        }

        private ProviderReference ExchangeReference()
        {
            var provider = new EllaVan.ExchangeChangeReporterProvider.ChangeReporterProvider();
            var configurator = new ChangeReporterConfigurator();
            configurator.Configuration.Settings.RepositorySettings.StoreDataPath = Path.Combine(DataFolder, "store") + Path.DirectorySeparatorChar;
            var reference = new ProviderReference(configurator, provider, new ManagedObject { Name = "corp.local", DisplayName = "DC=corp,DC=local" });
            configurator.MetaProviders[provider.ProviderType.ProviderName] = reference;
            return reference;
        }

        private static void WriteReport(string folder, string name, string body)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name + ".rdl"), string.Format(Rdl, body));
        }

        [Fact]
        public void ReportTreeComesFromTheReportFolderAndIsCheckedOnTheReportServer()
        {
            var reference = ExchangeReference();
            string folder = ReportFolder(reference);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            WriteReport(folder, "Summary", "<Textbox Name=\"T\"/>");
            WriteReport(Path.Combine(folder, "Audit"), "By User", "<Chart Name=\"C\"/>");
            var requests = new List<string>();
            int port;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/ReportServer/");
            listener.Start();
            var server = new Thread(() =>
            {
                // The report server's web service: ListChildren of "/" holds folder Exchange, of "/Exchange" report Summary.
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        string item = Regex.Match(body, "<Item>([^<]*)</Item>").Groups[1].Value;
                        lock (requests) requests.Add(context.Request.Url.AbsolutePath + " " + context.Request.Headers["SOAPAction"] + " " + item);
                        string child = item == "/" ? "Exchange" : "Summary";
                        byte[] answer = Encoding.UTF8.GetBytes(
                            "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                            "<ListChildrenResponse xmlns=\"http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices\"><CatalogItems>" +
                            "<CatalogItem><Name>" + child + "</Name><Path>" + item.TrimEnd('/') + "/" + child + "</Path><Type>Folder</Type></CatalogItem>" +
                            "</CatalogItems></ListChildrenResponse></soap:Body></soap:Envelope>");
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true };
            server.Start();
            try
            {
                var root = new NodeReportFolder(reference.ProviderLicInfo, reference);
                root.Expand();

                Assert.Equal(new[] { "Audit:NodeReportFolder", "Summary:ReportNode" }, root.Children.Select(c => c.DisplayName + ":" + c.GetType().Name).ToArray());
                Report summary = root.ReportFolder.Reports.Single();
                Assert.Equal("/Exchange/Summary", SRSReporting.ReportSRSPath(summary));
                Assert.Equal(ReportType.Chart, new ReportsManager(reference).LoadReportList().Single(r => r.Name == "By User").Type);

                reference.SQLReportingSettings.SRSReportServer = "http://127.0.0.1:" + port + "/ReportServer";
                using (var client = new ReportServerClient())
                {
                    client.Connect(reference.SQLReportingSettings.SRSReportServer);
                    Assert.True(client.ItemExists(summary));
                }
                string action = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices/ListChildren";
                // Connect checks the server (its root), then the report's folder and the report are looked up.
                string asmx = "/ReportServer/ReportService2005.asmx \"" + action + "\" ";
                Assert.Equal(new[] { asmx + "/", asmx + "/", asmx + "/Exchange" }, requests.ToArray());
            }
            finally
            {
                listener.Close();
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        [Fact]
        public void ServerParametersAreTheOnesTheReportDefinitionOnTheServerDeclares()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/ReportServer/");
            listener.Start();
            var urls = new List<string>();
            new Thread(() =>
            {
                // ListChildren (SOAP) finds folder Exchange and report Summary; URL access hands back its definition.
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        string item = Regex.Match(new StreamReader(context.Request.InputStream).ReadToEnd(), "<Item>([^<]*)</Item>").Groups[1].Value;
                        lock (urls) urls.Add(context.Request.Url.PathAndQuery);
                        string child = item == "/" ? "Exchange" : "Summary";
                        byte[] answer = Encoding.UTF8.GetBytes(context.Request.HttpMethod == "GET"
                            ? string.Format(Rdl, "").Replace("<Body>", "<ReportParameters><ReportParameter Name=\"From\"><DataType>DateTime</DataType><Prompt>From</Prompt></ReportParameter></ReportParameters><Body>")
                            : "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><ListChildrenResponse xmlns=\"http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices\"><CatalogItems>" +
                              "<CatalogItem><Name>" + child + "</Name><Path>" + item.TrimEnd('/') + "/" + child + "</Path><Type>Folder</Type></CatalogItem></CatalogItems></ListChildrenResponse></soap:Body></soap:Envelope>");
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            try
            {
                var reader = Activator.CreateInstance(typeof(ReportServerClient).Assembly.GetType("ReportParameterReader", true), true);
                var parameters = (Microsoft.Reporting.WinForms.ReportParameterInfoCollection)reader.GetType().GetMethod("GetServerParameters")
                    .Invoke(reader, new object[] { "/Exchange/Summary", "http://127.0.0.1:" + port + "/ReportServer" });

                Assert.Equal("From:DateTime", string.Join(",", parameters.Select(p => p.Name + ":" + p.DataType)));
                Assert.Contains("/ReportServer?/Exchange/Summary&rs:Command=GetReportDefinition", urls);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void SubscriptionWizardOffersNoReportFromABackupFolder()
        {
            var reference = ExchangeReference();
            string folder = ReportFolder(reference);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            WriteReport(folder, "Summary", "<Textbox Name=\"T\"/>");
            WriteReport(Path.Combine(folder, "Audit"), "By User", "<Textbox Name=\"T\"/>");
            WriteReport(Path.Combine(folder, "Audit_backup"), "By User Old", "<Textbox Name=\"T\"/>");
            try
            {
                // Mono cannot make the flag file hidden (ArgumentException); the file is made before that.
                try { BackupReportsSetupAction.BackupFolderInfo.MarkBackupFolder(Path.Combine(folder, "Audit_backup")); }
                catch (ArgumentException) { }
                var wizard = new SubscriptionWizard(((ChangeReporterConfigurator)reference.ChangeReporterConfigurator).Configuration, reference);
                using (var sheet = wizard.CreateSheet())
                {
                    ComboBox reports = Find<ComboBox>(sheet.Pages[0]).Single();
                    Assert.Equal(new[] { "By User", "Summary" }, reports.Items.Cast<Report>().Select(r => r.Name).ToArray());
                }
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        private static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T found)
                    yield return found;
                foreach (T inner in Find<T>(control))
                    yield return inner;
            }
        }

        // A name of letters, digits, spaces and . _ / - is taken (Next enabled); any other character refuses it.
        [Fact]
        public void SubscriptionWizardTakesAValidNameAndRefusesOneWithOtherCharacters()
        {
            var reference = ExchangeReference();
            string folder = ReportFolder(reference);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            WriteReport(folder, "Summary", "<Textbox Name=\"T\"/>");
            try
            {
                var wizard = new SubscriptionWizard(((ChangeReporterConfigurator)reference.ChangeReporterConfigurator).Configuration, reference);
                using (var sheet = wizard.CreateSheet())
                {
                    // The name box is the one limited to 60 characters; Next is the sheet's button.
                    TextBox name = Find<TextBox>(sheet.Pages[0]).Single(t => t.MaxLength == 60);
                    Button next = Find<Button>(sheet).Single(b => b.Text == "Next >");
                    name.Text = "Daily changes";
                    Assert.True(next.Enabled);
                    name.Text = "Daily changes #1";
                    Assert.False(next.Enabled);
                }
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        // A provider whose report folder holds no report still gets the wizard; its first page is not left.
        [Fact]
        public void SubscriptionWizardOpensForAProviderWithNoReports()
        {
            var reference = ExchangeReference();
            string folder = ReportFolder(reference);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            try
            {
                var wizard = new SubscriptionWizard(((ChangeReporterConfigurator)reference.ChangeReporterConfigurator).Configuration, reference);
                using (var sheet = wizard.CreateSheet())
                {
                    Assert.Empty(Find<ComboBox>(sheet.Pages[0]).Single().Items);
                    // With no report chosen the page is not left (the next page reads the report).
                    Assert.False(sheet.Pages[0].OnNext());
                }
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        // A subscription removed and another added under its name before one Save: the new one's file stays.
        [Fact]
        public void SubscriptionAddedUnderARemovedOnesNameIsKeptBySave()
        {
            string folder = Path.Combine(DataFolder, "subscriptions");
            var manager = new SubscriptionManager(folder);
            var old = new Subscription { Id = Guid.NewGuid(), Name = "Weekly changes" };
            manager.Collection.Add(old);
            manager.Save();

            var renewed = new Subscription { Id = Guid.NewGuid(), Name = "Weekly changes" };
            manager.Collection.Remove(old);
            manager.Collection.Add(renewed);
            manager.Save();

            var reloaded = new SubscriptionManager(folder);
            reloaded.Load();
            Assert.Equal(renewed.Id, reloaded.Collection.Single().Id);
        }

        // The report page lays out the filters with a 16-pixel padding (ReportUserControl.ArrangeFilterControls): the
        // filter controls stay whole inside the filters panel and the line ends that padding past them.
        [Fact]
        public void MainLabelPaddingKeepsTheFiltersWholeAndExtendsTheLine()
        {
            string file = Path.Combine(Directory.CreateDirectory(DataFolder).FullName, "Filtered.rdl");
            File.WriteAllText(file, string.Format(Rdl, "").Replace("<Body>", "<ReportParameters><ReportParameter Name=\"User\"><DataType>String</DataType></ReportParameter></ReportParameters><Body>"));
            using (var page = new UserControl { Width = 1000 })
            using (var filters = new ReportFiltersUserControl { AutoSize = true, Mode = Microsoft.Reporting.WinForms.ProcessingMode.Local })
            {
                page.Controls.Add(filters);
                filters.ReportParametersHandler = new EllaVan.SQLReportViewer.Subscription.ReportParametersManager();
                filters.Report = new Report { FullPath = file };
                filters.LoadFilters();
                filters.SetMainLabelPadding(16);
                var panel = filters.Controls.OfType<Panel>().Single();
                var line = filters.Controls.OfType<Label>().Single(l => l.BorderStyle == BorderStyle.Fixed3D);
                Assert.True(panel.Left + filters.GetControlsRightBorder() <= Math.Min(filters.Width, panel.Left + panel.ClientSize.Width));
                Assert.Equal(panel.Left + filters.GetControlsRightBorder() + 16, line.Right);
            }
        }
    }
}
