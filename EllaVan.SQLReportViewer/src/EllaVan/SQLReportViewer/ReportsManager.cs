// Types of namespace EllaVan.SQLReportViewer that the part declares but lost, written from their callers
// (NodeReportFolder, ReportNode, ReportView, ReportUserControl, ReportServerClient, ReportStructureValidator,
// StepOne, the role dialog, the upload form): the reports of a provider as they lie on disk (a folder tree
// of .rdl files in the program's Reports folder) and where they go on the report server.
using System;
using System.Collections.Generic;
using System.IO;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    /// <summary>Whether a report item is in place (on disk and on the server) or still to be made.</summary>
    public enum Status
    {
        NotGenerated,
        Generated
    }

    /// <summary>How PartialLoadReports reads a folder: Read keeps what is loaded, Write reloads it from disk.</summary>
    public enum ReportLoadindMode
    {
        Read,
        Write
    }

    /// <summary>The text of the upload form's button, which tells what pressing it does.</summary>
    public enum ButtonType
    {
        Cancel,
        Close
    }

    public delegate void ReportServerEventHandler(object sender, ReportServerEventArgs e);

    public delegate void ReportServerErrorEventHandler(object sender, ReportServerErrorEventArgs e);

    /// <summary>What a link on a report folder page points at (ReportHtmlBuilder, ReportFolderUserControl).</summary>
    public enum ItemKind
    {
        Report,
        Folder,
        /// <summary>The same as Folder: the folder page compares links with this name.</summary>
        ReportFolder = Folder
    }

    /// <summary>A report could not be put on the report server.</summary>
    public class ReportUploadException : Exception
    {
        public ReportUploadException(string message) : base(message)
        {
        }

        public ReportUploadException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>A SQL Server role with its permissions (the role dialog's catalog).</summary>
    public interface ISQLRole
    {
        string Name { get; }
        string Permissions { get; }
    }


    /// <summary>The root of a provider's report tree.</summary>
    public class SQLReportConfiguration
    {
        public SQLReportConfiguration()
        {
            RootReport = new ReportFolder();
        }

        public ReportFolder RootReport { get; set; }
    }

    /// <summary>Where a report stands on the report server.</summary>
    public class ReportSRSSettings
    {
        public string ReportSRSPath(Report report)
        {
            return SRSReporting.ReportSRSPath(report);
        }

        /// <summary>The folder part of a server path ("/A/B/Report" gives "/A/B"; an item of the root gives "/").</summary>
        public static string GetParent(string path)
        {
            return SRSReporting.GetParent(path);
        }
    }

    /// <summary>
    /// The reports of one provider: the folder named after the provider in the Reports folder of the change
    /// reporter's program folder, its subfolders and .rdl files.
    /// </summary>
    public class ReportsManager
    {
        public const string ReportFileExtension = ".rdl";

        private readonly ProviderReference providerReference;

        public ReportsManager(ProviderReference providerReference)
        {
            this.providerReference = providerReference;
            SRSSettings = new ReportSRSSettings();
        }

        public ReportSRSSettings SRSSettings { get; private set; }

        /// <summary>The top folder of the provider's reports, on disk and on the report server.</summary>
        public string RootReportFolderName
        {
            get { return providerReference.ProviderName; }
        }

        /// <summary>The folder holding the report folders of all providers: Reports in the change reporter's program folder (the base every server path is relative to).</summary>
        public string BaseDirectory
        {
            get { return ConfigurationSettings.GetChangeReporterInstallPath() + "Reports" + Path.DirectorySeparatorChar; }
        }

        /// <summary>The provider's root folder, its first level loaded. A missing folder throws DirectoryNotFoundException.</summary>
        public SQLReportConfiguration CreateRoot()
        {
            string path = Path.Combine(BaseDirectory, RootReportFolderName);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(path);
            SQLReportConfiguration configuration = new SQLReportConfiguration();
            configuration.RootReport = NewFolder(path);
            PartialLoadReports(configuration.RootReport, ReportLoadindMode.Write);
            return configuration;
        }

        /// <summary>Loads the subfolders and reports directly in folder (Write: again from disk; Read: only when nothing is loaded).</summary>
        public void PartialLoadReports(ReportFolder folder, ReportLoadindMode mode)
        {
            if (mode == ReportLoadindMode.Read && (folder.Folders.Count > 0 || folder.Reports.Count > 0))
                return;
            folder.Folders.Clear();
            folder.Reports.Clear();
            foreach (string directory in Directory.GetDirectories(folder.FullPath))
                folder.Folders.Add(NewFolder(directory));
            foreach (string file in Directory.GetFiles(folder.FullPath, "*" + ReportFileExtension))
                folder.Reports.Add(NewReport(file));
            folder.Folders.Sort();
            folder.Reports.Sort();
        }

        /// <summary>Every report of the provider, in all folders.</summary>
        public List<Report> LoadReportList()
        {
            return LoadReportList(folder => false);
        }

        /// <summary>The reports of the provider, leaving out the folders (and what is under them) that skipFolder picks (StepOne: backup and hidden folders).</summary>
        public List<Report> LoadReportList(Func<ReportFolder, bool> skipFolder)
        {
            List<Report> reports = new List<Report>();
            Collect(CreateRoot().RootReport, skipFolder, reports);
            return reports;
        }

        private void Collect(ReportFolder folder, Func<ReportFolder, bool> skipFolder, List<Report> reports)
        {
            PartialLoadReports(folder, ReportLoadindMode.Read);
            reports.AddRange(folder.Reports);
            foreach (ReportFolder child in folder.Folders)
                if (!skipFolder(child))
                    Collect(child, skipFolder, reports);
        }

        /// <summary>The report's definition (its .rdl file's text).</summary>
        public static string LoadReportDefinition(Report report)
        {
            return File.ReadAllText(report.SourcePath);
        }

        private ReportFolder NewFolder(string path)
        {
            ReportFolder folder = new ReportFolder();
            folder.Name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
            folder.FullPath = path;
            folder.BaseDirectory = BaseDirectory;
            folder.Status = Status.Generated;
            return folder;
        }

        private Report NewReport(string file)
        {
            Report report = new Report();
            report.Name = Path.GetFileNameWithoutExtension(file);
            report.Extension = ReportFileExtension;
            report.SourcePath = file;
            report.BaseDirectory = BaseDirectory;
            report.ReportDate = File.GetLastWriteTime(file);
            report.Source = ReportSource.SRS;
            report.Status = Status.Generated;
            report.Type = new ReportDocument(report).GetReportType();
            return report;
        }
    }
}

/// <summary>A console node of the report tree: its provider, its reports and its default view.</summary>
public interface IReportFolderNode
{
    EllaVan.ChangeReporterConfigurator.ProviderReference ProviderReference { get; }
    EllaVan.SQLReportViewer.ReportsManager ReportsManager { get; }
    void SetDefaultViewDescription();
}
