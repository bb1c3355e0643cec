// Types of namespace EllaVan.SQLReportViewer that the part declares but lost, written from their callers:
// a report's kind (ReportDocument, ReportNode), where it comes from (Report, ReportServerWatcher,
// ReportStructureValidator), the view's load state (ReportUserControl), the members every report item has
// (SRSReporting.ItemSRSPath, ReportFolderBaseView) and the errors the view path throws.
using System;
using System.Collections.Generic;
using EllaVan.SQLReportViewer.Subscription;

namespace EllaVan.SQLReportViewer
{
    /// <summary>The kind of a report; Chart is also the RDL element name ReportDocument looks for.</summary>
    public enum ReportType
    {
        Report,
        Chart,
        Matrix,
        Snapshot
    }

    /// <summary>Where a report item comes from.</summary>
    public enum ReportSource
    {
        FileSystem,
        SRS,
        ReportServer
    }

    /// <summary>The state of a report page: filters not shown yet, filters shown, report shown, or failed.</summary>
    public enum LoadState
    {
        NotLoaded,
        FiltersLoaded,
        ReportLoaded,
        LoadError
    }

    /// <summary>A report item (report or report folder) on disk and on the report server.</summary>
    public interface IReport
    {
        string Name { get; set; }
        string DisplayName { get; }
        string FullPath { get; }
        string BaseDirectory { get; set; }
    }

    /// <summary>The report server and SQL Server settings of the provider are not filled in.</summary>
    public class ReportingSettingsNotConfiguredException : Exception
    {
        public ReportingSettingsNotConfiguredException(string message) : base(message)
        {
        }
    }

    /// <summary>The report's folder is not on the report server.</summary>
    public class ReportServerItemNotFoundException : Exception
    {
        public ReportServerItemNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>The processor Report picks for snapshot reports; nothing of its own is called.</summary>
    public class SnaphotReportProcessor : ReportProcessor
    {
    }
}
