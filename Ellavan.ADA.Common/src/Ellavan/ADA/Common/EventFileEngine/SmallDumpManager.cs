/*
 * Merges small event dump files for one domain. The caller takes the domain's write lock, then a
 * global semaphore and the merging mutex. It lists the log files in the save path for the date
 * range, groups them by server and runs one merger per server. If the lock or the semaphore cannot
 * be had, the work is skipped, and errors during listing and merging are traced rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Common.EventFileEngine
{
    public static class SmallDumpManager
    {
        #region private members
        /// <summary>
        /// Passed to each merger as its size argument; 1024*1024*800 is 838,860,800 bytes.
        /// </summary>
        private static readonly int filesize = 1024*1024*800; 
        #endregion
        public static void ProcessSmallDumps(string domainName, string strSavePath, DateTime dtFrom, DateTime dtTo)
        {
            //restrict access 
            using (ReaderWriterResourceLock rwlock = ResourceLockFactory.CreateLock(domainName))
            {
                Trace.TraceInformation("Waiting write lock for {0}");
                // If the write lock is not granted within the timeout, the method returns without
                // merging and without tracing.
                if (rwlock.TryEnterWriteLock(ResourceLockFactory.LockTimeout))
                {
                    try
                    {
                        MakeFilesFromSmallDumps(domainName, strSavePath, dtFrom, dtTo);
                    }
                    finally
                    {
                        rwlock.ExitWriteLock();
                    }
                }
            }
        }

        private static void MakeFilesFromSmallDumps(string domainName, string strSavePath, DateTime dtFrom, DateTime dtTo)
        {
            string[] filenames = null;
            if (MutexManager.WaitForSemaphore(domainName, MutexLevel.Global, MutexPrefixes.AdevtFile, 100, 100, 1))
            {
                try
                {
                    // The merging mutex is released and closed in the finally block whether
                    // merging succeeded or threw.
                    MutexManager.OwnMutex(domainName, MutexLevel.Global, MutexPrefixes.Merging);
                    // A null result leaves nothing to merge, and the mutex is still released
                    // below.
                    filenames = FileFunctions.GetEventLogNames(strSavePath, dtFrom, dtTo);
                    if (filenames != null)
                    {
                        List<EllaVanFileByServer> mergedlist = new List<EllaVanFileByServer>(AdevtFileManager.SeparateEventFiles(filenames));
                        ProcessSmallDumpsByServer(mergedlist);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("ProccessSmallDumpsByServer thrown an exception: {0} \r\n{1}", ex.Message, ex.StackTrace);                                        
                }
                finally
                {
                    MutexManager.ReleaseMutex(domainName, MutexLevel.Global, MutexPrefixes.Merging);
                    MutexManager.CloseMutex(domainName, MutexLevel.Global, MutexPrefixes.Merging);
                }
            }
            else
            {
                //log not own mutex
                Trace.TraceWarning("Unable to wait for global mutex for small dumps collection");
            }
        }

        private static void ProcessSmallDumpsByServer(IList<EllaVanFileByServer> fileList)
        {
            try
            {
                //each server has own LOG list
                for (int i = 0; i < fileList.Count; i++)
                {
                    EllaVanFileByServer eventFile = fileList[i];
                    // The first file's directory is the merger's path, so every group must hold at
                    // least one file. Any exception stops the loop, and later servers are not
                    // merged in this call.
                    SmallDumpsMerger dumpsMerger = new SmallDumpsMerger(eventFile.files[0].FilePath, eventFile.serverName, eventFile.files, filesize);
                    dumpsMerger.MergeDumpsByServer();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Could not process SMALLDUMPS " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

    }
}
