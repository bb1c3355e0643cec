/*
 * Builds the paths of the temporary and regular service log files inside the base folder of one
 * managed object, and deletes both files on retention. Both paths are recomputed on every call
 * from the repository path manager.
 */
using Ellavan.Common.Services.IO;
using System;
using System.IO;


namespace Ellavan.O365.AzureAd
{
    public class LoggingManager
    {
        RepositoryPathManager _repositoryManager;

        public LoggingManager(Guid managedObjectId, string shortTermArchivePath)
        {
            _repositoryManager = new RepositoryPathManager(managedObjectId, shortTermArchivePath, null);
        }

        public string GetTemporaryServiceLogPath()
        {
            return Path.Combine(_repositoryManager.GetBaseManagedObjectPath(), Constants.TemporaryLogFileName);
        }

        public string GetServiceLogPath()
        {
            return Path.Combine(_repositoryManager.GetBaseManagedObjectPath(), Constants.LogFileName);
        }

        /// <summary>
        /// Retention removes both log files outright instead of trimming them. The temporary log is
        /// deleted first, then the regular one.
        /// </summary>
        public void PerformRetention()
        {
            //delete logs
            FileHelper.DeleteFileSafe(GetTemporaryServiceLogPath());
            FileHelper.DeleteFileSafe(GetServiceLogPath());
        }
    }
}
