/*
 * Applies two retention passes to event files listed by the repository manager. PerformRetention
 * first deletes every file returned for the range from DateTime.MinValue up to the minimum
 * retention date. It then takes the files returned from the empty-file retention date up to now
 * and deletes those under 100 bytes, sparing the most recently written ones.
 */
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.Common.Services.IO;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Ellavan.O365.AzureAd
{
    public abstract class EventRetentionManager
    {
        private DateTime _minRetentionDate;
        private DateTime _emptyRetentionDate;
        private IEventFileRepositoryManager _repositoryManager;

        protected EventRetentionManager(IEventFileRepositoryManager repositoryManager, DateTime minRetentionDate, DateTime emptyFileRetentionDate)
        {
            _repositoryManager = repositoryManager;
            _minRetentionDate = minRetentionDate;
            _emptyRetentionDate = emptyFileRetentionDate;
        }

        public virtual void PerformRetention()
        {
            //delete out of retention files
            Trace.TraceInformation($"Deleting all event files, written before {_minRetentionDate.ToString()}");
            foreach (var file in _repositoryManager.GetFiles(DateTime.MinValue, _minRetentionDate))
            {
                FileHelper.DeleteFileSafe(file.FileName);
            }

            // delete empty files excepting last one
            Trace.TraceInformation($"Deleting all empty event files, written before {_emptyRetentionDate.ToString()}");
            // A null result or an empty list skips the second pass entirely.
            var files = _repositoryManager.GetFiles(_emptyRetentionDate, DateTime.UtcNow);

            if (files != null && files.Count > 0)
            {
                // Every file that shares the latest LastEventTimeWritten is kept, so ties at the
                // maximum are all skipped.
                DateTime max = files.Max((EventFile e) => e.LastEventTimeWritten);
                foreach (var file in files)
                {
                    if (file.LastEventTimeWritten >= max)
                    {
                        continue;
                    }
                    try
                    {
                        FileInfo fileInfo = new FileInfo(file.FileName);
                        // Files smaller than 100 bytes count as empty: a 40-byte file is deleted,
                        // while a 150-byte one stays.
                        if (fileInfo.Length < 100)
                        {
                            Trace.TraceInformation($"Deleting file {file.FileName} as it is empty  - size {fileInfo.Length}");
                            FileHelper.DeleteFileSafe(file.FileName);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A missing file, which makes FileInfo.Length throw, or a failed delete is
                        // only logged, and the loop moves on to the next file.
                        Trace.TraceWarning($"Cannot find or delete file {file.FileName}. Error - {exception}");
                    }
                }
            }
            Trace.TraceInformation("Deleting empty event files is complete");
        }
    }
}
