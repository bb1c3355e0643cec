/*
 * Finds the gpreport.html file inside snapshot directories and checks that snapshots are usable.
 * Find turns a policy GUID into a directory through the base class, then into the report inside
 * it. ValidateDirectory passes when at least one entry returned by Load contains a report.
 * ValidateSnapshot accepts a file only if it exists and is longer than two bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Collections.Generic;
using HtmlAgilityPack;

using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// Controls GP report file in the snapshot directory structure
    /// </summary>
    internal class GroupPolicyReportManager : GroupPolicyFileManager
    {
        public GroupPolicyReportManager(string repositoryPath) : base(repositoryPath)
        {
        }

        public override string Find(Guid guid)
        {
            return GetReportFilePath(base.Find(guid));
        }

        private static string[] GpReportFilesOf(String snapshotDir)
        {
            List<string> gpOfSnapshot = new List<string>();

            foreach (var item in Load(snapshotDir))
            {
                string reportFile = GetReportFilePath(item);
                if (!String.IsNullOrEmpty(reportFile))
                {
                    gpOfSnapshot.Add(reportFile);
                }
            }

            return gpOfSnapshot.ToArray();
        }

        /// <summary>
        /// Null, not an empty string, marks a missing directory or a missing report, and
        /// GpReportFilesOf filters those out.
        /// </summary>
        private static string GetReportFilePath(string path)
        {
            if (Directory.Exists(path))
            {
                var filePath = System.IO.Path.Combine(path, "gpreport.html");
                if (File.Exists(filePath))
                {
                    return filePath;
                }
            }
            return null;
        }

        public static bool ValidateSnapshot(string filename)
        {
            return System.IO.File.Exists(filename)
                   && new System.IO.FileInfo(filename).Length > 2;
        }

        public static bool ValidateDirectory(string snapshotDir)
        {
            return GpReportFilesOf(snapshotDir).Length > 0;
        }
    }
}
