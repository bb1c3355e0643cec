/*
 * Resolves file names for a managed object's service log under its base folder from the repository
 * path manager, and deletes the log files during retention.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;
    using System.IO;
    using Ellavan.Common.Services.IO;

    public class LoggingManager
    {
        private RepositoryPathManager pathManager;

        public LoggingManager(Guid managedObjectId, string shortTermArchivePath)
        {
            pathManager = new RepositoryPathManager(managedObjectId, shortTermArchivePath);
        }

        public string GetTemporaryServiceLogPath()
        {
            var logFilePath = Path.Combine(pathManager.GetBaseManagedObjectPath(), "servicelog.tmp");

            return logFilePath;
        }

        public string GetRandomTemporaryServiceLogPath()
        {
            // A new GUID in each name, as in servicelog<guid>.tmp, gives a distinct file per call.
            var logFilePath = Path.Combine(pathManager.GetBaseManagedObjectPath(), $"servicelog{Guid.NewGuid()}.tmp");

            return logFilePath;
        }

        public string GetServiceLogPath()
        {
            var logFilePath = Path.Combine(pathManager.GetBaseManagedObjectPath(), "servicelog.dat");

            return logFilePath;
        }

        /// <summary>
        /// Only the fixed temporary file and the main log file are removed; files from
        /// GetRandomTemporaryServiceLogPath are left in place.
        /// </summary>
        public void PerformRetention()
        {
            FileHelper.DeleteFileSafe(this.GetTemporaryServiceLogPath());
            FileHelper.DeleteFileSafe(this.GetServiceLogPath());
        }
    }
}
