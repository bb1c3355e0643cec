/*
 * Compacts the AAL folder by merging XML snapshot files written more than three days ago into
 * fewer, larger files per server. Under the domain write lock, it parses every file name and picks
 * the old XML files plus EVTX files written in the same period. It then sorts them newest first
 * and walks the list, collecting runs of consecutive XML files from one server. Each run is merged
 * into a temporary file, which is then renamed to a name covering the run's combined time range.
 * Source files are deleted only after their run merged; EVTX files are never merged themselves and
 * only split runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Ellavan.Auditing;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.Repository;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.AAL
{
    public class AALSnapshotMergeRetentionPolicy : IRetentionPolicy
    {
        private readonly string domainName;
        private readonly string repositoryBaseDirectory;

        public AALSnapshotMergeRetentionPolicy(string domainName, string repositoryBaseDirectory)
        {
            this.domainName = domainName;
            this.repositoryBaseDirectory = repositoryBaseDirectory;
        }

        public void PerformRetention()
        {
            // Domains whose forest name fails the check are skipped without taking the lock.
            if (!Singleton<DomainConfiguration>.Instance.CheckForestName(domainName))
                return;

            using (ReaderWriterResourceLock hLock = DomainLockProvider.GetLockForDomain(this.domainName))
            {
                String strTraceMessage = "AALRetentionPolicy : Waiting for lock";
                Trace.TraceInformation(strTraceMessage);
                // If the write lock is not obtained within the timeout, the pass is skipped and
                // nothing is changed.
                if (hLock.TryEnterWriteLock(DomainLockProvider.RETENTION_LOCK_TIMEOUT))
                {
                    try
                    {
                        this.DoMergeRetentionPolicy();
                    }
                    finally
                    {
                        hLock.ExitWriteLock();
                    }
                }
            }
            return;
        }

        #region Merging

        private void DoMergeRetentionPolicy()
        {
            string strAALFolder = AALRepositoryManager.GetAALFolder(this.domainName, this.repositoryBaseDirectory);

            string[] aalFilesXmlNames = Directory.GetFiles(strAALFolder, "*" + CAuditFileConst.FILE_EXT_Xml, SearchOption.TopDirectoryOnly);

            // A folder with no XML files ends the pass before anything else is read.
            if (!CollectionHelpers.HasElements(aalFilesXmlNames))
                return;

            string[] aalFilesEvtxNames = Directory.GetFiles(strAALFolder, "*" + CAuditFileConst.FILE_EXT_Evtx, SearchOption.TopDirectoryOnly);

            //
            // select xml files that should be merged
            //

            List<EllaVanEventFile> aalFilesXml = CreateNwFilesFromFileNames(aalFilesXmlNames);

            DateTime dtMaxDateTimeToMerge;
            {
                // The three-day border is in UTC; only XML files written before it are merged, so
                // recent files stay as written.
                DateTime dateBorder = DateTime.UtcNow - TimeSpan.FromDays(3);
                dtMaxDateTimeToMerge = dateBorder;
            }

            var aalFilesXmlToMerge = new List<EllaVanEventFile>();
            foreach (var nwFile in aalFilesXml)
            {
                if (nwFile.TimeWritten.ToUniversalTime() < dtMaxDateTimeToMerge)
                    aalFilesXmlToMerge.Add(nwFile);
            }

            // When no XML file is old enough, the EVTX files are not even parsed.
            if (!CollectionHelpers.HasItems(aalFilesXmlToMerge))
                return;

            //
            // select evtx files that should be merged
            //

            List<EllaVanEventFile> aalFilesEvtx = CreateNwFilesFromFileNames(aalFilesEvtxNames);

            var aalFilesEvtxToMerge = new List<EllaVanEventFile>();

            foreach (var nwFile in aalFilesEvtx)
            {
                // Unlike the XML check, TimeWritten is compared here without conversion to UTC.
                if (nwFile.TimeWritten >= dtMaxDateTimeToMerge)
                    continue;

                aalFilesEvtxToMerge.Add(nwFile);
            }

            //
            // combine archive files to merge
            //
            var aalFilesToMerge = new List<EllaVanEventFile>(
                (aalFilesEvtxToMerge.Count + aalFilesXmlToMerge.Count) * 2);

            {
                DateTime oldestTimeWrittenForSelectedXml = aalFilesXmlToMerge.Min(nwFile => nwFile.TimeWritten);


                // Of the old EVTX files, only those written after the oldest selected XML file are
                // kept. Older EVTX files would sort after every XML file and so would split no
                // run.
                var evtxFilesToMergeExtra = aalFilesEvtxToMerge.Where(nwFile => nwFile.TimeWritten > oldestTimeWrittenForSelectedXml);

                aalFilesToMerge.AddRange(evtxFilesToMergeExtra);
            }
            aalFilesToMerge.AddRange(aalFilesXmlToMerge);

            //
            // merge archive files
            //
            SortFilesByFileTime(aalFilesToMerge);

            // aalFilesTmp holds the current run; aalFilesMerged collects every file whose run was
            // merged, for deletion at the end.
            List<EllaVanEventFile> aalFilesTmp = new List<EllaVanEventFile>();
            List<EllaVanEventFile> aalFilesMerged = new List<EllaVanEventFile>();
            EllaVanEventFile nwFilePrev = null;
            foreach (var nwFile in aalFilesToMerge)
            {
                bool bProcessingComplete = false;

                // An XML file joins the current run when the run is empty or the previous XML file
                // came from the same computer (case-insensitive). A file from another computer
                // closes the run without joining any, so it is left untouched in this pass.
                // Example, newest first: A1, A2, B1, B2 gives runs [A1, A2] and [B2]; B1 closes
                // the first run.
                if (nwFile.FullPath.EndsWith(CAuditFileConst.FILE_EXT_Xml))
                {
                    if (nwFilePrev != null)
                    {
                        if (nwFilePrev.ComputerName.EqualsOrdinalIgnoreCase(nwFile.ComputerName))
                        {
                            aalFilesTmp.Add(nwFile);
                            bProcessingComplete = true;
                        }
                    }
                    else
                    {
                        aalFilesTmp.Add(nwFile);
                        bProcessingComplete = true;
                    }

                    nwFilePrev = nwFile;
                }
                // Any file that was not added, whether an EVTX file or an XML file from another
                // computer, closes the current run.
                if (!bProcessingComplete && CollectionHelpers.HasItems(aalFilesTmp))
                {
                    string serverName = aalFilesTmp.First().ComputerName;

                    try
                    {
                        // A failed merge is logged and its sources are kept; the run is cleared
                        // either way, so the next file starts afresh.
                        MergeFiles(serverName, strAALFolder, aalFilesTmp);

                        aalFilesMerged.AddRange(aalFilesTmp);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("DoMergeRetentionPolicy() : merge failed, source files kept : '{0}'", ex);
                    }

                    aalFilesTmp.Clear();

                    //must start collecting over from the scratch
                    nwFilePrev = null;
                }
            }
            // The last run has no following file to close it, so it is flushed here.
            if (CollectionHelpers.HasItems(aalFilesTmp))
            {
                string serverName = aalFilesTmp.First().ComputerName;

                try
                {
                    MergeFiles(serverName, strAALFolder, aalFilesTmp);

                    aalFilesMerged.AddRange(aalFilesTmp);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("DoMergeRetentionPolicy() : merge failed, source files kept : '{0}'", ex);
                }

                aalFilesTmp.Clear();
            }
            // Only source files of runs that MergeFiles completed are deleted.
            foreach (var nwFile in aalFilesMerged)
                FileHelper.DeleteFileSafe(nwFile.FullPath);
        }

        /// <summary>
        /// File names the converter cannot parse are logged and left out, so they are neither
        /// merged nor deleted.
        /// </summary>
        private static List<EllaVanEventFile> CreateNwFilesFromFileNames(ICollection<string> fileNames)
        {
            var aalFiles = new List<EllaVanEventFile>(fileNames.Count);

            var aalFileConv = new AALFileConverter();
            foreach (var fileName in fileNames)
            {
                var parsedFile = aalFileConv.ConvertToEllaVanFile(fileName);

                if (parsedFile != null)
                    aalFiles.Add(parsedFile);
                else
                    Trace.TraceWarning("Cannot parse file : skipping ({0})", fileName);
            }

            return aalFiles;
        }

        private static void SortFilesByFileTime(List<EllaVanEventFile> filesToSort)
        {
            // Negating the comparison sorts newest TimeWritten first.
            filesToSort.Sort((i, b) => -i.TimeWritten.CompareTo(b.TimeWritten));
        }

        private static void MergeFiles(string serverName, string rootDir, IEnumerable<EllaVanEventFile> filesToMerge)
        {
            // A run of one file is only renamed to the merged naming form with its own times; no
            // content is rewritten.
            if (filesToMerge.Count() == 1)
            {
                var file = filesToMerge.First();
                File.Move(file.FullPath, Path.Combine(rootDir, AALRepositoryManager.ConstructAALFileName(file.StartDT, file.EndDT, file.TimeWritten, serverName, true)));
                return;
            }
            
            // Events are first written to a temporary file in the same folder, so the final name
            // appears only after all sources have been read completely.
            string tempFileToMerge = FileHelper.CreateTempFileName(rootDir);

            try
            {
                DateTime dtMin = DateTime.MaxValue;
                DateTime dtMax = DateTime.MinValue;
                DateTime dtMaxWriteTime = DateTime.MinValue;
                // try to save the data we need
                using (XmlEventWriter xwriter = new XmlEventWriter(tempFileToMerge))
                {

                    // The merged name covers the earliest start, the latest end and the latest
                    // write time of all inputs. Example: 01:00–02:00 written at 03:00 plus
                    // 02:00–05:00 written at 06:00 gives 01:00–05:00 written at 06:00.
                    foreach (var file in filesToMerge)
                    {
                        if (file.EndDT > dtMax)
                        {
                            dtMax = file.EndDT;
                        }
                        if (file.StartDT < dtMin)
                        {
                            dtMin = file.StartDT;
                        }
                        if (file.TimeWritten > dtMaxWriteTime)
                        {
                            dtMaxWriteTime = file.TimeWritten;
                        }

                        using (AalResultReader xmlRdr = new AalResultReader(file.FullPath))
                        {
                            foreach (AALResult._Event ev in xmlRdr.ReadEvents())
                            {
                                xwriter.WriteEvent(ev);
                            }
                        }
                    }
                }

                // The guard keeps the initial sentinel values out of a file name; if it fails, the
                // temporary file is removed in finally.
                if (dtMin != DateTime.MaxValue && dtMax != DateTime.MinValue)
                    File.Move(tempFileToMerge, Path.Combine(rootDir, AALRepositoryManager.ConstructAALFileName(dtMin, dtMax, dtMaxWriteTime, serverName, true)));
            }
            catch (Exception ex)
            {
                Trace.TraceError("MergeFiles() : error occurred : '{0}'", ex);
                // Rethrowing lets the caller keep the source files.
                throw;
            }
            finally
            {
                // After a successful move the temporary path no longer exists, so only leftovers
                // from a failure are deleted here.
                if (File.Exists(tempFileToMerge))
                {
                    FileHelper.DeleteFileSafe(tempFileToMerge);
                }

            }
        }
        #endregion Merging
    }
}
