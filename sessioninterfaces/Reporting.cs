// Part of sessioninterfaces, missing from the tree and written from its callers, the change-reporter
// providers' session pages (090 SessionUserControl): where a report comparing two runs is kept, how it
// is opened, and how an error is shown. Only the members the providers call.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace sessioninterfaces
{
    public static class ConfigurationSettings
    {
        /// <summary>The console's name in its providers' task names (089: "ELM" + it).</summary>
        public static string EllaVanManagamentConsoleName
        {
            get { return "EllaVan Management Console"; }
        }

        /// <summary>The folder of the change reporters' reports: EllaVan\Change Reporter\Reports in the user's documents.</summary>
        public static string EllaVanChangeReporterReportFolderPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "EllaVan", "Change Reporter", "Reports"); }
        }

        /// <summary>The machine's configuration repository, where the providers keep their sessions (137; as EllaVan.ChangeReporterConfigurator.Repository.GetConfigurationRepositary(true)).</summary>
        public static string GetChangeReporterRepositoryPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EllaVan");
        }
    }

    public static class Reporting
    {
        /// <summary>A report's path: one folder per provider display name under the report folder.</summary>
        public static string ReportFilePath(string reportFolder, string providerDisplayName, string fileName)
        {
            return Path.Combine(Path.Combine(reportFolder, providerDisplayName), fileName);
        }

        /// <summary>The extension of a provider's report files (they are HTML).</summary>
        public static string GetReportFileNameExtension(eSessionProvider provider)
        {
            return ".html";
        }

        /// <summary>Opens a report in the program the system has for its kind of file.</summary>
        public static void ReportViewApplicationRun(string reportFilePath)
        {
            Process.Start(new ProcessStartInfo(reportFilePath) { UseShellExecute = true });
        }
    }

    public static class ErrorHandlerHelper
    {
        public static void ErrorBox(string message, Exception ex, IWin32Window owner)
        {
            Trace.TraceError("{0}: {1}", message, ex);
            MessageBox.Show(owner, message + Environment.NewLine + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>An error message without an exception (156).</summary>
        public static void ErrorBox(string message, IWin32Window owner)
        {
            Trace.TraceError(message);
            MessageBox.Show(owner, message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
