/*
 * Models one node of a report tree: a folder holding child folders and reports, and able to
 * round-trip through XmlSerializer with all of its state except Status. Names are stored in
 * XML-encoded form, and DisplayName decodes them for the user. Some checks use only the lists
 * already loaded in memory, while HasChildrenPartialLoad looks at the directory on disk.
 * CopyReportFolder builds a new folder tree for display and hides nothing itself; callers such as
 * ReportFolderUserControl filter the copy afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EllaVan.SQLReportViewer
{
    public class ReportFolder : IComparable<ReportFolder>, IReport
    {
        private string name = string.Empty;
        private string typeGUID = string.Empty;
        private string fullPath = string.Empty;
        private string baseDirectory = string.Empty;
        private List<ReportFolder> folders = new List<ReportFolder>();
        private List<Report> reports = new List<Report>();
        private Status status;

        public ReportFolder()
        {
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        /// <summary>
        /// XmlConvert.DecodeName turns escape sequences back into characters, so a stored
        /// "My_x0020_Reports" displays as "My Reports".
        /// </summary>
        public string DisplayName => XmlConvert.DecodeName(name);

        public string TypeGUID
        {
            get => typeGUID;
            set => typeGUID = value;
        }

        public List<Report> Reports
        {
            get => reports;
            set => reports = value;
        }

        public List<ReportFolder> Folders
        {
            get => folders;
            set => folders = value;
        }

        /// <summary>
        /// Status is left out of XML, so a deserialized folder keeps the enum's default value until
        /// it is set again.
        /// </summary>
        [XmlIgnore]
        public Status Status
        {
            get => status;
            set => status = value;
        }

        public string FullPath
        {
            get => fullPath;
            set => fullPath = value;
        }

        /// <summary>
        /// Sorts by the encoded Name with a culture-sensitive string comparison; a null argument
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(ReportFolder folder)
        {
            return this.Name.CompareTo(folder.Name);
        }

        /// <summary>
        /// Counts only what is already in the lists, so a folder whose contents have not been
        /// loaded answers false.
        /// </summary>
        public bool HasChildren()
        {
            return this.Folders.Count > 0 || this.Reports.Count > 0;
        }

        /// <summary>
        /// Reads the disk at FullPath instead: any subdirectory or any top-level .bmp file counts,
        /// other file types do not, and a missing directory makes Directory throw.
        /// </summary>
        public bool HasChildrenPartialLoad()
        {
            return Directory.GetDirectories(this.FullPath, "*", SearchOption.TopDirectoryOnly).Length > 0 || Directory.GetFiles(this.FullPath, "*.bmp", SearchOption.TopDirectoryOnly).Length > 0;
        }

        /// <summary>
        /// Searches depth-first through the whole subtree and stops at the first exact,
        /// case-sensitive match; this folder's own name is not compared.
        /// </summary>
        public bool ReportFolderExists(string reportFolderName)
        {
            bool exists = false;

            for (int i = 0; i < this.Folders.Count && !exists; i++)
                exists = this.Folders[i].Name == reportFolderName || this.Folders[i].ReportFolderExists(reportFolderName);
            return exists;
        }

        /// <summary>
        /// Unlike ReportFolderExists, this looks only at direct reports, not at reports in
        /// subfolders.
        /// </summary>
        public bool ReportExists(string reportName)
        {
            return this.Reports.Exists(e => e.Name == reportName);
        }

        public string BaseDirectory
        {
            get { return baseDirectory; }
            set { baseDirectory = value; }
        }

        /// <summary>
        /// Returns the encoded names of direct children only, with all folder names first, followed
        /// by report names.
        /// </summary>
        public string[] GetEntireItems()
        {
            var items = new List<string>();

            foreach (var folder in Folders)
            {
                items.Add(folder.Name);
            }

            foreach (var report in Reports)
            {
                items.Add(report.Name);
            }

            return items.ToArray();
        }

        /// <summary>
        /// The comparison ignores case, so "Z.WCOMSYNC" also counts as hidden; the signature fits
        /// List.RemoveAll as a predicate.
        /// </summary>
        public static bool IsHiddenReportFolder(ReportFolder reportFolder)
        {
            return reportFolder.Name.Equals(ReportingConstants.HiddenReportFolderName, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Copies from reportFolder2 into reportFolder and appends to the target's existing lists
        /// rather than replacing them; TypeGUID is not copied.
        /// </summary>
        public static void CopyReportFolder(ReportFolder reportFolder, ReportFolder reportFolder2)
        {
            reportFolder.Name = reportFolder2.Name;
            reportFolder.FullPath = reportFolder2.FullPath;
            reportFolder.BaseDirectory = reportFolder2.BaseDirectory;
            reportFolder.Status = reportFolder2.Status;

            foreach (var folder in reportFolder2.Folders)
            {
                ReportFolder subFolder = new ReportFolder();

                CopyReportFolder(subFolder, folder);
                reportFolder.Folders.Add(subFolder);
            }

            // The same Report instances are shared, so a change to a report made through the copy
            // also shows up in the source tree.
            reportFolder.Reports.AddRange(reportFolder2.Reports);
        }
    }
}
