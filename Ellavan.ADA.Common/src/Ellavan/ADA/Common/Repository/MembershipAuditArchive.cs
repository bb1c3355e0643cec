/*
 * Keeps dated copies of one membership database file in an archive directory and lists, filters
 * and deletes them by their archive time. Each copy is named with a timestamp, a dash and the
 * current file's name, and the listing recovers the time from that name. The archiving, listing
 * and deleting methods therefore all depend on the same naming scheme.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Ellavan.Common.Services.IO;
using System.Collections.ObjectModel;


namespace Ellavan.ADA.Common.Repository
{
    public class MembershipAuditArchive
    {
        private string archiveDirectory;
        private string databaseName;

        internal MembershipAuditArchive(string databaseName, string archiveDirectory)
        {
            this.archiveDirectory = archiveDirectory;
            this.databaseName = databaseName;
        }

        public virtual MembershipDatabase CurrentMembershipDatabase
        {
            // A new object is built on every access, and its Exist check reads the file system at
            // the moment it is called.
            get { return new MembershipDatabase(databaseName); }
        }

        public virtual Collection<MembershipDatabase> GetArchivedMembershipDatabases()
        {
            List<MembershipDatabase> result = new List<MembershipDatabase>();
            // A missing archive directory yields an empty collection rather than an error.
            if (Directory.Exists(archiveDirectory))
            {
                foreach (string fn in Directory.GetFiles(archiveDirectory, "*-" + Path.GetFileName(databaseName)))
                {
                    // The archive time is parsed from the full path returned by GetFiles, not
                    // taken from file metadata.
                    result.Add(new MembershipDatabase(fn, fn.ParseSnapshotDateTime()));
                }
            }
            result.Sort((a, b) => a.ArchiveTime.CompareTo(b.ArchiveTime));
            return new Collection<MembershipDatabase>(result);
        }

        public virtual Collection<MembershipDatabase> GetArchivedMembershipDatabases(DateTime from, DateTime to)
        {
            var archivedDatabases = GetArchivedMembershipDatabases();

            // Both bounds are inclusive, and the result keeps the ascending time order of the
            // unfiltered list.
            return new Collection<MembershipDatabase>(archivedDatabases.Where(db => db.ArchiveTime >= from)
                                                                       .Where(db => db.ArchiveTime <= to)
                                                                       .ToList());
        }

        /// <summary>
        /// Does nothing when the current database file does not exist. The copy is named with the
        /// timestamp prefixed to the current file name, which is the pattern the archive listing
        /// searches for.
        /// </summary>
        public void ArchiveCurrentMembershipDatabase(DateTime timestamp)
        {
            if (CurrentMembershipDatabase.Exist)
            {
                var fn = timestamp.ConstructFileName() + "-" + Path.GetFileName(CurrentMembershipDatabase.Name);
                fn = Path.Combine(archiveDirectory, fn);
                FileHelper.CreateDirectoryIfNotExists(archiveDirectory);
                FileHelper.CopyFileSafe(CurrentMembershipDatabase.Name, fn);
            }
        }

        public void RetainArchivedDatabases(DateTime timestamp)
        {
            // Deletes every archived copy whose parsed time is at or before timestamp; for
            // example, copies from the 1st, 5th and 9th with a timestamp on the 5th leave only the
            // copy from the 9th.
            foreach (var database in GetArchivedMembershipDatabases(DateTime.MinValue, timestamp))
            {
                string fileName = database.Name;
                FileHelper.DeleteFileSafe(fileName);
            }
        }
    }
}
