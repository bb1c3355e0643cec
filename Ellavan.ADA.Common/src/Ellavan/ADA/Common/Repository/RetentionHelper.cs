/*
 * Finds the entries in one folder that match a search pattern, asks a parser delegate for each
 * entry's date, and runs a caller-supplied action on those dated before a UTC cutoff. Cutoffs are
 * counted back from now in days or months. If the folder is missing, any retention call returns
 * without doing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Settings;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.ADA.Common.Repository
{
    public class RetentionHelper
    {
        public static DateTime CreateRetentionDate(int days, DateTime currentTime)
        {
            // Math.Abs makes the sign irrelevant, so 30 and -30 both give the current UTC time
            // minus thirty days.
            return currentTime.ToUniversalTime().AddDays(Math.Abs(days) * -1);
        }

        public static DateTime CreateRetentionDateFromMonths(int months, DateTime currentTime)
        {
            // There is no Math.Abs here, so a negative months value gives a cutoff later than now.
            return currentTime.ToUniversalTime().AddMonths(months * -1);
        }

        private static void Perform(IEnumerable<string> fileNames, int days, RetentionDateTimeParser parser, Action<string> action)
        {
            Perform(fileNames, CreateRetentionDate(days, DateTime.UtcNow), parser, action);
        }

        private static void Perform(IEnumerable<string> fileNames, DateTime retentionTime, RetentionDateTimeParser parser, Action<string> action)
        {
            string currentFileName = default;
            foreach(var fileName in fileNames)
            {
                currentFileName = fileName;
                // Entries the parser rejects are skipped, not acted on. An exception from the
                // action is not caught and ends the loop, leaving later entries untouched.
                if(!parser(currentFileName, out var creationTime))
                {
                    continue;
                }
                // The comparison is strict, so an entry dated exactly at the cutoff is kept.
                if(creationTime < retentionTime)
                {
                    action(currentFileName);
                }
            }
        }

        public void PerformDirectoryRetention(string directory, string searchPattern, int days, RetentionDateTimeParser directoryParser, Action<string> retentionAction)
        {
            PerformDirectoryRetention(directory, searchPattern, CreateRetentionDate(days, DateTime.UtcNow), directoryParser, retentionAction);
        }

        public void PerformDirectoryRetention(string directory, string searchPattern, DateTime retentionTime, RetentionDateTimeParser directoryParser, Action<string> retentionAction)
        {
            if(!Directory.Exists(directory))
            {
                return;
            }

            // GetDirectories searches only the top level, so nested folders are judged only
            // through their top-level parent.
            Perform(Directory.GetDirectories(directory, searchPattern), retentionTime, directoryParser, retentionAction);
        }

        public void PerformFileRetention(string directory, string searchPattern, DateTime retentionTime, RetentionDateTimeParser fileParser, Action<string> retentionAction)
        {
            if(!Directory.Exists(directory))
            {
                return;
            }

            Perform(Directory.GetFiles(directory, searchPattern), retentionTime, fileParser, retentionAction);
        }

        public void PerformFileRetention(string directory, string searchPattern, int days, RetentionDateTimeParser fileParser, Action<string> retentionAction)
        {
            if(!Directory.Exists(directory))
            {
                return;
            }

            Perform(Directory.GetFiles(directory, searchPattern), days, fileParser, retentionAction);
        }
    }
}
