/*
 * Deletes AAL XML snapshot files whose newest event, as encoded in the file name, is older than
 * the configured number of days. The work runs only when the domain's forest name passes the check
 * and the domain write lock, taken from the same provider as the merge policy, is obtained within
 * the retention timeout.
 */
using System;
using System.Diagnostics;
using System.IO;

using Ellavan.Auditing;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Repository;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.AAL
{
    public class AALSnapshotRetentionPolicy : IRetentionPolicy
    {
        readonly private string domainName;
        readonly private string repositoryBaseDirectory;
        readonly private int retentionPeriod; //files are kept for X days.

        public AALSnapshotRetentionPolicy(string domainName, string repositoryBaseDirectory, int retentionPeriod)
        {
            this.domainName = domainName;
            this.repositoryBaseDirectory = repositoryBaseDirectory;
            this.retentionPeriod = retentionPeriod;
        }

        public void PerformRetention()
        {
            if (!Singleton<DomainConfiguration>.Instance.CheckForestName(domainName))
                return;
            using (ReaderWriterResourceLock hLock = DomainLockProvider.GetLockForDomain(this.domainName))
            {
                String strTraceMessage = "AALSnapshotRetentionPolicy : Waiting for lock";
                Trace.TraceInformation(strTraceMessage);
                // If the lock is not obtained in time, this pass does nothing.
                if (hLock.TryEnterWriteLock(DomainLockProvider.RETENTION_LOCK_TIMEOUT))
                {
                    try
                    {
                        this.PerformRetentionIntarnal();
                    }
                    finally
                    {
                        hLock.ExitWriteLock();
                    }
                }
            }
            return;
        }

        #region Purging

        /// <summary>
        /// Removes AAL files whose newest event is older than the retention period
        /// </summary>
        public void PerformRetentionIntarnal()
        {
            string strAALFolder = AALRepositoryManager.GetAALFolder(this.domainName, this.repositoryBaseDirectory);

            string[] aFilesAAl = Directory.GetFiles(strAALFolder, "*" + CAuditFileConst.FILE_EXT_Xml, SearchOption.TopDirectoryOnly);

            for (int i = 0; i < aFilesAAl.Length; i++)
            {
                string strFullFileName = aFilesAAl[i];

                if (string.IsNullOrEmpty(strFullFileName))
                    continue;

                string strShortFileName = Path.GetFileNameWithoutExtension(strFullFileName);

                DateTime dtMin = DateTime.MinValue;
                DateTime dtMax = DateTime.MinValue;
                DateTime dtMaxWriteTime = DateTime.MinValue;
                string sDomainName = string.Empty;

                // Files whose names do not parse are kept. The age check truncates UtcNow minus
                // the end time to whole days and requires strictly more than retentionPeriod. With
                // 30 days, a file ending 30.9 days ago stays and one ending 31 days ago is
                // deleted.
                if (!AALFileConverter.ParseFileName(strShortFileName, ref dtMin, ref dtMax, ref sDomainName, ref dtMaxWriteTime))
                    continue;

                //if time of purging is met, remove file
                if ((DateTime.UtcNow - dtMax).Days > retentionPeriod)
                    FileHelper.DeleteFileSafe(strFullFileName);
            }
        }
        #endregion Purging
    }
}
