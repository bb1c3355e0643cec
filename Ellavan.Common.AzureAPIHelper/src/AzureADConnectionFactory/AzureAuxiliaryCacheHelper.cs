/*
 * Stores per-user cache records in one XML file, keyed by the upper-cased user id, with reads and
 * writes run through SynchronizationHelper under a global wait handle name built from
 * FILE_CACHE_LOCK. Reads fail soft: a missing file or any exception returns false, and a file that
 * parses to null is deleted. Writes read, merge and rewrite the whole file under the same lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using EllaVanLib;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public partial class AzureAuxiliaryCacheHelper
    {
        private static string NormalizeUserUniqueId(string uniqueId)
        {
            return uniqueId.ToUpper();
        }
        public static bool TryReadCacheRecord(string file, string uniqueId, ref AzureAuxiliaryCacheRecord cacheRecord, int MaxLockWaitTimeSeconds = 60)
        {
            if (!File.Exists(file))
            {
                return false;
            }

            try
            {
                AzureAuxiliaryCache cache = null;
                // Only the file read and parse run under the lock; the key lookup below works on
                // the parsed copy.
                SynchronizationHelper.SynchronousRun(() => { cache = XmlUtility.XmlStr2Obj<AzureAuxiliaryCache>(XmlUtility.ReadFromFile(file)); }, SynchronizationHelper.CreateGlobalWaitHandleName(FILE_CACHE_LOCK),
                    new TimeSpan(0, 0, MaxLockWaitTimeSeconds));

                if (cache == null)
                {
                    //There is file with incorrect xml - try to remove
                    TrasyRemoveFile(file);
                    return false;
                }

                string nid = NormalizeUserUniqueId(uniqueId);
                if (cache != null && cache.ContainsKey(nid))
                {
                    cacheRecord = cache[nid];
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from locking, reading or parsing is logged and reported as a miss.
                Trace.TraceInformation($"Exception when read file {file}: {ex.ToString()}");
            }
            return false;
        }

        private static void TrasyRemoveFile(string file)
        {
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Unlike the read, exceptions here propagate to the caller. If the existing file parses to
        /// null, a fresh cache replaces it and its old records are lost.
        /// </summary>
        public static void PutCacheRecord(string file, string uniqueId, AzureAuxiliaryCacheRecord cacheRecord, int MaxLockWaitTimeSeconds = 60)
        {
            string nid = NormalizeUserUniqueId(uniqueId);
            SynchronizationHelper.SynchronousRun(() =>
            {
                AzureAuxiliaryCache cache = null;

                //Try to read existing cache
                if (File.Exists(file))
                {
                    cache = XmlUtility.XmlStr2Obj<AzureAuxiliaryCache>(XmlUtility.ReadFromFile(file));
                }

                //Cache not exists, create
                if (cache == null)
                {
                    cache = new AzureAuxiliaryCache();
                }

                //Write to file
                if (cache.ContainsKey(nid))
                {
                    cache[nid] = cacheRecord;
                }
                else
                {
                    cache.Add(nid, cacheRecord);
                }
                // The whole cache is serialized and rewritten while the lock is still held, so
                // another writer cannot interleave its changes.
                XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr(cache), file);
            }, SynchronizationHelper.CreateGlobalWaitHandleName(FILE_CACHE_LOCK), new TimeSpan(0, 0, MaxLockWaitTimeSeconds));
        }
    }
}
