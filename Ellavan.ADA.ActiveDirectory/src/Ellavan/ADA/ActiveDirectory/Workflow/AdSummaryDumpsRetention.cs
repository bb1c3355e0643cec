/*
 * Trims a scope's AD summary dump files while holding a per-scope write lock. Retention opens
 * every dump up to the given time, oldest first, and counts the elements in each. It then deletes
 * dumps from the front of that list while the elements that remain still reach the
 * finished-changes cache size. Dumps that are missing or cannot be opened are deleted outright,
 * together with their index files. Finally, index files are removed for every dump that has no
 * companion service file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class AdSummaryDumpsRetention
    {
        private readonly ScopeCommonSettings _scopeItem;
        private readonly Repository _repository;
        /// <summary>
        /// The minimum number of elements to keep across the remaining dumps. Deletion stops before
        /// the remaining count would drop below this value.
        /// </summary>
        private readonly int _finishedChangesCache;

        public AdSummaryDumpsRetention(ScopeCommonSettings scopeItem, Repository repository, int finishedChangesCache)
        {
            _scopeItem = scopeItem;
            _repository = repository;
            _finishedChangesCache = finishedChangesCache;
        }

        public void PerformRetention(DateTime lastProcessedSummaryDumpTime)
        {
            // The lock is keyed by scope item id, so it excludes only other holders of the same
            // scope's dump lock.
            using (var locker = AdSummaryDumpsLockServices.CreateResourceLock(_scopeItem.Id))
            {
                var message = string.Concat(@"Entering write lock. Scope item id = ", _scopeItem.Id);
                Trace.TraceInformation(message);
                locker.EnterWriteLock();
                try
                {
                    Retention(lastProcessedSummaryDumpTime);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Retention failed. " + string.Format(
                        "ScopeItemId = {0}; Exception = {1}", _scopeItem.Id, ex));
                }
                finally
                {
                    if (locker.IsWriteLock)
                    {
                        locker.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only files named exactly as the dump followed by .idx and digits, in the dump's
        /// own folder. For a dump named d1, the files d1.idx0 and d1.IDX12 are removed, but
        /// d1.idx_old stays, because the regex narrows the broader wildcard search.
        /// </summary>
        private void RemoveDumpWithIndexes(string dumpFilePath)
        {
            var dumpName = Path.GetFileNameWithoutExtension(dumpFilePath);
            var dumpIndexesPattern = dumpName + @".idx*";
            var dumpIndexesRegex = new Regex("^" + Regex.Escape(dumpName) + @"\.idx\d+$", RegexOptions.IgnoreCase);

            var dirName = Path.GetDirectoryName(dumpFilePath);

            foreach (var indexFilePath in Directory.GetFiles(dirName, dumpIndexesPattern, SearchOption.TopDirectoryOnly))
            {
                if (!dumpIndexesRegex.IsMatch(Path.GetFileName(indexFilePath)))
                    continue;
                Trace.TraceInformation(@"Remove index file: " + indexFilePath);
                FileHelper.DeleteFileSafe(indexFilePath);
            }
        }

        /// <summary>
        /// Searches the directory recursively and removes the index files of each dump that has no
        /// companion file with the service-file extension.
        /// </summary>
        private void RemoveAllIndexFiles(string sourceDir)
        {
            foreach (var dumpFilePath in Directory.GetFiles(sourceDir, ADReportUtil.AllFilesInAllSubFolderPattern
                , SearchOption.AllDirectories))
            {
                if (!File.Exists(Path.ChangeExtension(dumpFilePath, null) + FileExtensions.SummaryDumpsServiceFiles))
                {
                    RemoveDumpWithIndexes(dumpFilePath);
                }
            }
        }

        private void Retention(DateTime lastProcessedSummaryDumpTime)
        {
            var filesToRetention = new List<DumpFileInfo>(SummaryDumpsServices.GetAdSummaryDumpsInfos(_repository
                , DateTime.MinValue, lastProcessedSummaryDumpTime));
            // Sorted by FileTime so that the oldest dumps come first.
            filesToRetention.Sort((first, second) => first.FileTime.CompareTo(second.FileTime));

            Trace.TraceInformation("Performing retention of AD dumps for scope '" + _scopeItem.Name + "'. " +
                                   string.Format("Up to DateTime(UTC): {0}", lastProcessedSummaryDumpTime));

            var dumpsById = new Dictionary<DumpFileInfo, int>();

            var allElementsCount = 0;
            foreach (var dumpFile in filesToRetention)
            {
                // A dump that cannot be opened leaves dataMap null. A missing file is traced as a
                // warning; any other failure is traced as an error.
                IDataMap<Guid, ADChangeElem> dataMap = null;
                try
                {
                    dataMap = new DumpMapProvider<Guid, ADChangeElem>(dumpFile.FilePath,
                        AdSummaryMapedDumpWriterFactory.GetAdSummaryDumpsSerializer(),
                        AdSummaryMapedDumpWriterFactory.GetGuidMapStorage(dumpFile.FilePath))
                        .GetDataMap();
                }
                catch (FileNotFoundException ex)
                {
                    Trace.TraceWarning(@"Dump file: " + dumpFile.FilePath +
                                       " is not exist while performing retention; Exception = " + ex.Message);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("Exception while processing file: {0}; Exception = {1}",
                        dumpFile.FilePath, ex));
                }

                // Unreadable or missing dumps are removed with their indexes and are not counted
                // toward the total.
                if (dataMap == null)
                {
                    Trace.TraceInformation(@"Try to remove dump file: " + dumpFile.FilePath +
                                           @" if it is empty or invalid");
                    RemoveDumpWithIndexes(dumpFile.FilePath);
                    FileHelper.DeleteFileSafe(dumpFile.FilePath);
                    continue;
                }

                // An exception thrown while reading the count is not caught here. It leaves the
                // method and is logged by PerformRetention, while the finally block still disposes
                // the map.
                try
                {
                    var idsCount = dataMap.AllItemsCount;

                    Trace.TraceInformation(string.Format("File: {0} count of elements {1}", dumpFile.FilePath, idsCount));
                    dumpsById.Add(dumpFile, idsCount);
                    allElementsCount += dataMap.AllItemsCount;
                }
                finally
                {
                    if (dataMap != null)
                        dataMap.Dispose();
                }
            }

            Trace.TraceInformation(string.Format("Count of elements in all files {0}", allElementsCount));

            // Example: counts of 100, 50 and 30 with a cache of 60 give a total of 180. After the
            // first file, 80 remain, which is at least 60, so that file is deleted. After the
            // second file, 30 remain, which is below 60, so the walk stops and the last two files
            // stay.
            var elementsLeft = allElementsCount;
            var tobeDeleted = new List<DumpFileInfo>();
            foreach (var file in dumpsById.Keys)
            {
                elementsLeft -= dumpsById[file];
                if (elementsLeft >= _finishedChangesCache)
                {
                    tobeDeleted.Add(file);
                    continue;
                }
                break;
            }

            Trace.TraceInformation(string.Format("There are {0} files to Delete. Ids left is more than {1}", tobeDeleted.Count,
                                                 _finishedChangesCache));
            Trace.TraceInformation(string.Format("{0} id are left", elementsLeft));

            foreach (var dumpFile in tobeDeleted)
            {
                RemoveDumpWithIndexes(dumpFile.FilePath);
                FileHelper.DeleteFileSafe(dumpFile.FilePath);
            }

            // Runs even when no dumps were deleted.
            RemoveAllIndexFiles(_repository.AdSummaryDumpsDirectory);
        }
    }
}
