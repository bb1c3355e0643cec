/*
 * Deletes expired files from a snapshot repository by handing each folder, search pattern and date
 * parser to a RetentionHelper, which deletes with File.Delete or a recursive Directory.Delete
 * whatever is dated before a cutoff. PerformRetention runs the virtual PerformRetentionCore. That
 * method covers the shared base-folder patterns, agent warning files and real-time change files,
 * then passes the base folder to a FileRetentionPolicy with the same period. The int overloads
 * take the cutoff from the stored period at call time, while the DateTime overloads use a cutoff
 * given by the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Repository
{
    public class RepositoryRetentionPolicy : IRetentionPolicy
    {
        /// <summary>
        /// Despite their names these are wildcard search patterns given to Directory.GetFiles, not
        /// bare extensions, so each needs its asterisk to match more than one exact name.
        /// </summary>
        protected const string WarningFileExtension = "*_warnings.txt";
        protected const string ExchangeSnapshotExtention = "*.escr";
        protected const string ADUncomprSnapshotExtention = "*.adcr.uncompr";
        protected const string EventFileExtension = "*.adevt";
        protected const string TimestampFileExtension = "*.ts";
        protected const string RootDomainErrorFileExtension = "*_ROOT_DN_errors.txt";
        protected const string DirSyncDomainChangesExtension = "*.adcr.domain";
        protected const string DirSyncConfigurationChangesExtension = "*.adcr.configuration";
        protected const string DirSyncSchemaChangesExtension = "*.adcr.schema";
        protected const string ChangesExtension = "*.changes";
        protected const string AgentWarningFileExtension = "*.wrn";
        protected const string ActiveDirectorySnapshotExtension = "*.adcr";
        protected const string ErrorAdcrFileExtension = "*adcr_errors.txt";

        private readonly Repository repository;
        /// <summary>
        /// A number of days. RetentionHelper takes its absolute value and counts back from the
        /// current UTC time, so 7 and -7 both remove entries dated more than seven days ago.
        /// </summary>
        private readonly int retentionPeriod;
        private RetentionHelper helper = new RetentionHelper();

        public RepositoryRetentionPolicy(Repository repository, int retentionPeriod)
        {
            this.repository = repository;
            this.retentionPeriod = retentionPeriod;
        }

        protected Repository Repository
        {
            get { return repository; }
        }

        protected int RetentionPeriod
        {
            get { return retentionPeriod; }
        }

        public void PerformRetention()
        {
            this.PerformRetentionCore();
        }

        protected void PerformFileRetention(string directory, string extension, RetentionDateTimeParser fileParser)
        {
            // Matched files whose name the parser cannot date stay in place; only files dated
            // strictly before the cutoff are deleted.
            helper.PerformFileRetention(directory, extension, RetentionPeriod, fileParser, File.Delete);
        }

        protected void PerformFileRetention(string directory, string extension, RetentionDateTimeParser fileParser, DateTime retentionTime)
        {
            // Uses the given cutoff as is and ignores RetentionPeriod.
            helper.PerformFileRetention(directory, extension, retentionTime, fileParser, File.Delete);
        }

        protected void PerformDirectoryRetention(string directory, string extension, RetentionDateTimeParser fileParser)
        {
            helper.PerformDirectoryRetention(directory, extension, RetentionPeriod, fileParser, (path) => Directory.Delete(path, true));
        }

        protected void PerformDirectoryRetention(string directory, string extension, RetentionDateTimeParser fileParser, Action<string> retentionAction, DateTime retentionTime)
        {
            // The caller supplies both the cutoff and what to do with each expired folder, so
            // nothing is deleted unless retentionAction deletes it.
            helper.PerformDirectoryRetention(directory, extension, retentionTime, fileParser, retentionAction);
        }

        protected void PerformCommonRetentionInternal()
        {
            // Event and timestamp files are dated by the event-file parser and the rest by the
            // snapshot parser; a file that matches a pattern but yields no date survives.
            PerformFileRetention(Repository.BaseDirectory, WarningFileExtension, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformFileRetention(Repository.BaseDirectory, ADUncomprSnapshotExtention, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformFileRetention(Repository.BaseDirectory, EventFileExtension, AdevtFileManager.TryEventFileCollectionTime);
            PerformFileRetention(Repository.BaseDirectory, TimestampFileExtension, AdevtFileManager.TryEventFileCollectionTime);
            PerformFileRetention(Repository.BaseDirectory, RootDomainErrorFileExtension, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformFileRetention(Repository.BaseDirectory, DirSyncDomainChangesExtension, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformFileRetention(Repository.BaseDirectory, ErrorAdcrFileExtension, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
        }

        public virtual void PerformRetentionCore()
        {
            Trace.TraceInformation("Performing retention with retention period of {0} day(s)...", RetentionPeriod);
            PerformCommonRetentionInternal();
            PerformFileRetention(Repository.BaseDirectory, AgentWarningFileExtension, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            // Domain change files are swept here in the real-time folder as well as in the base
            // folder during the common pass.
            PerformFileRetention(Repository.RealTimeChangesDirectory, DirSyncDomainChangesExtension, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformFileRetention(Repository.RealTimeChangesDirectory, DirSyncConfigurationChangesExtension, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformFileRetention(Repository.RealTimeChangesDirectory, DirSyncSchemaChangesExtension, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformFileRetention(Repository.RealTimeChangesDirectory, ChangesExtension, ADSnaps_Shared_functions.TryParseSnapshotDateTime);

            // Runs last, on the base folder with the same period; an exception from an earlier
            // delete ends the method before this point.
            var adcrRetention = new FileRetentionPolicy(this.Repository.BaseDirectory, this.RetentionPeriod);
            adcrRetention.PerformRetention();
        }
    }
}
