/*
 * Reads a report's parameter definitions through one ReportViewer kept in a field. For a server
 * report, it first checks through ReportServerClient that the item exists, then switches the
 * viewer to remote mode. For a local file, it switches to local mode and replaces the viewer
 * whenever the path changes.
 */
using System;
using Microsoft.Reporting.WinForms;
using EllaVan.SQLReportViewer;


internal sealed class ReportParameterReader {
    
    /// <summary>
    /// This first viewer does not have EnableHyperlinks set. Only viewers created by ResetViewer
    /// do.
    /// </summary>
    private ReportViewer reportViewer = new ReportViewer();

    private void ResetViewer() {
        reportViewer = new ReportViewer();
        reportViewer.LocalReport.EnableHyperlinks = true;
    }

    public ReportParameterInfoCollection GetServerParameters(string reportPath, string serverUrl) {
        string directoryName = default(string);
        string parentPath = default(string);

        // The client is disposed before the viewer is configured, so it is used only for the
        // existence check.
        using (ReportServerClient client = new ReportServerClient()) {
            client.Connect(serverUrl);
            directoryName = SRSReporting.GetDirectoryName(reportPath);
            parentPath = SRSReporting.GetParent(reportPath);
            // Existence is checked by splitting the report path into directory name and parent
            // path with SRSReporting.
            if (!client.ItemExists(directoryName, parentPath)) {
                throw new ReportServerItemNotFoundException(string.Format(LocalizedResources.ItemNotFoundText(), directoryName, serverUrl));
            }
        }
        // Reuses the same viewer as the local path. After this call, GetLocalParameters finds it
        // in remote mode and sets local mode again.
        reportViewer.ProcessingMode = ProcessingMode.Remote;
        reportViewer.ServerReport.ReportServerUrl = new Uri(serverUrl);
        reportViewer.ServerReport.ReportPath = reportPath;
        return reportViewer.ServerReport.GetParameters();
    }

    public ReportParameterInfoCollection GetLocalParameters(string reportPath) {
        // A changed path gets a fresh viewer with hyperlinks enabled. Calling again with the same
        // path keeps the current viewer.
        if (reportViewer.LocalReport.ReportPath != reportPath) {
            ResetViewer();
        }
        reportViewer.ProcessingMode = ProcessingMode.Local;
        reportViewer.LocalReport.ReportPath = reportPath;
        return reportViewer.LocalReport.GetParameters();
    }
}
