/*
 * Static helpers that map a report file under a base directory to its Reporting Services catalog
 * paths and back. Backslashes become the root folder string, which is also used as the path
 * separator. GetParent and GetDirectoryName split catalog paths at their last separator.
 */
using System;
using System.Collections.Generic;

namespace EllaVan.SQLReportViewer
{
    public class SRSReporting
    {
        public const string DATA_SOURCE_NAME = "Data Source";
        public const string MODEL_NAME = "Model";

        public static string ReportPath(Report report)
        {
            // Cuts the source path at the first occurrence of name plus extension. For
            // C:\Base\Sales\Q1.rdl with name Q1 and extension .rdl, this gives C:\Base\Sales\.
            return report.SourcePath.Remove(report.SourcePath.IndexOf(report.Name + report.Extension));
        }
        
        public static string ReportRdlPath(Report report)
        {
            return report.BaseDirectory + ReportFolder(report) + @"\";
        }

        public static string ReportFullPath(Report report)
        {
            return report.SourcePath;
        }

        public static string ItemSRSPath(IReport item)
        {
            string path = item.FullPath.Replace(item.BaseDirectory, String.Empty);
            path = Resources.RS_RootFolder + path.Replace(@"\", Resources.RS_RootFolder);
            return path;
        }

        public static string ReportSRSPath(Report report)
        {
            string path = ReportPath(report);
            // The index is taken on SourcePath but applied to ReportPath; this works because
            // ReportPath is a prefix of SourcePath.
            path = path.Substring(report.SourcePath.IndexOf(report.BaseDirectory)
                + report.BaseDirectory.Length);
            // Continuing with base C:\Base\, the remaining Sales\ becomes root + Sales + root +
            // Q1.
            path = Resources.RS_RootFolder + path.Replace(@"\", Resources.RS_RootFolder) + report.Name;
            return path;
        }

        public static string ReportFolder(Report report)
        {
            string folder = report.SourcePath.Substring(report.SourcePath.IndexOf(report.BaseDirectory)
                + report.BaseDirectory.Length);
            // Keeps only the first segment after the base directory. For a file that sits directly
            // in the base directory, IndexOf returns -1 and Remove throws.
            folder = folder.Remove(folder.IndexOf(@"\"));
            return folder;
        }

        public static string DataSource(Report report)
        {
            return Resources.RS_RootFolder + ReportFolder(report) + @"/Data Source";
        }

        /// <summary>
        /// Returns everything before the last separator. It returns the root when the separator is
        /// absent or at index 0, and an empty string for null or empty input.
        /// </summary>
        public static string GetParent(string url)
        {
            string res = String.Empty;
            if (!String.IsNullOrEmpty(url))
            {
                int index = url.LastIndexOf(Resources.RS_RootFolder);
                string result = (index <= 0 ? Resources.RS_RootFolder : url.Substring(0, index));
                res = result;
            }
            return res;
        }

        public static string GetDirectoryName(string url)
        {
            string directoryName = String.Empty;
            if (!String.IsNullOrEmpty(url))
            {
                string[] values = url.Split(new char[] { '/' });
                directoryName = values[values.Length - 1];
            }

            return directoryName;
        }

        public static string SRSToDrivePath(string baseDirectory, string srsPath)
        {
            string srsFolder = GetParent(srsPath);

            // Drops a leading slash and converts the rest to backslashes so that Path.Combine
            // treats it as a path relative to baseDirectory.
            srsFolder = srsFolder.StartsWith(@"/") ? srsFolder.Remove(0, 1).Replace(@"/", @"\") : srsFolder.Replace(@"/", @"\");
            string folder = System.IO.Path.Combine(baseDirectory, srsFolder);

            return folder;
        }
    }
}
