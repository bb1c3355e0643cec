/*
 * Deletes event files in one directory whose end time falls before a cut-off. Each run takes a
 * global mutex built from the directory's last path segment; if the mutex cannot be acquired
 * within 30 seconds, the run is skipped with a warning. Each matching file is opened as an event
 * file to read its end time. A failure on one file is traced, and the loop continues with the
 * next.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.Resources;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.EventFileEngine;

namespace Ellavan.ADA.Common.Repository
{
    public class EventFileRetentionPolicy : IRetentionPolicy
    {
        #region Fields
        private string directoryName;
        private DateTime retentionPeriod;
        private string extension;
        #endregion// Fields

        #region Constructor
        public EventFileRetentionPolicy(string directory, string extension, DateTime startTime)
        {
            // A null directory becomes empty, and PerformRetention then returns at once, because
            // Directory.Exists is false for an empty path.
            DirectoryName = directory ?? string.Empty;
            RetentionPeriod = startTime;
            Extension = extension;
        }
        #endregion// Constructor

        #region Properties
        public string DirectoryName
        {
            get { return directoryName; }
            private set { directoryName = value; }
        }

        /// <summary>
        /// Despite the name, this is a point in time, not a span: files ending strictly before it
        /// are deleted.
        /// </summary>
        public DateTime RetentionPeriod
        {
            get { return retentionPeriod; }
            set { retentionPeriod = value; }
        }

        public string Extension
        {
            get { return extension; }
            set { extension = value; }
        }
        #endregion// Properties

        #region Public Methods

        public void PerformRetention()
        {
            if (!Directory.Exists(DirectoryName))
                return;

            string[] filesToDelete;

            // The name is built from the last path segment only, for example Logs for both
            // C:\a\Logs and D:\b\Logs.
            using (var mutex = SynchronizationHelper.CreateAllowEveryoneMutex(SynchronizationHelper.CreateGlobalWaitHandleName(Path.GetFileName(DirectoryName))))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        filesToDelete = Directory.GetFiles(DirectoryName, string.Format(Resources.UntranslatableRes.FilePattern, Extension));

                        for (int i = 0; i < filesToDelete.Length; i++)
                        {
                            string filePath = filesToDelete[i];
                            try
                            {
                                DeleteFileIfNecessary(filePath);
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceWarning(Properties.Resources.STR_EVENT_FILE_RETENTION_POLICY_DELETE_ERROR, filePath, ex);
                            }
                        }
                    }
                    finally
                    {
                        // Released in finally so that a throw from GetFiles does not leave the
                        // mutex held.
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    Trace.TraceWarning(Properties.Resources.STR_EVENT_FILE_RETENTION_POLICY_MUTEX_ERROR);
                }
            }
        }
        #endregion// Public Methods

        #region Helper Methods
        private void DeleteFileIfNecessary(string filePath)
        {
            var snap = new EllaVanEventFile(filePath);

            // The comparison is strict, so a file whose end time equals the cut-off is kept.
            if (snap.EndDT < RetentionPeriod)
            {
                File.Delete(filePath);
            }
            
        }
        #endregion// Helper Methods
    }// class EventFileRetentionPolicy
}
