/*
 * Reads and writes a single Tenant record in an XML file at a fixed path, holding a named mutex
 * around each access so that readers and writers on the same path do not interleave. The
 * constructor creates the mutex once per instance, with a name derived from the path. GetTenant
 * and SaveTenant each acquire it, use a SerializableObjectStorage with an XmlObjectSerializer for
 * the single operation, and release it in a finally block. GetTenant returns null when the file
 * does not exist.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    public class TenantStorage
    {
        private string _filePath;

        private readonly System.Threading.Mutex mutex;

        public TenantStorage(string path)
        {
            _filePath = path;
            // Only the exact ":\" sequence is stripped before building the name, e.g.
            // C:\data\AzureAdTenant.xml becomes Cdata\AzureAdTenant.xml, so instances built for
            // the same path get the same name.
            var mutexName = SynchronizationHelper.CreateGlobalWaitHandleName(path.Replace(@":\", string.Empty));
            mutex = SynchronizationHelper.CreateAllowEveryoneMutex(mutexName);
        }

        public static readonly string DefaultFileName = "AzureAdTenant.xml";

        public Tenant GetTenant()
        {
            Trace.TraceInformation("TenantStorage.GetTenant() called."); 

            // Existence is checked before taking the mutex, so a missing file returns null without
            // waiting; a file created right after this check is seen only by the next call.
            if (!File.Exists(_filePath))
            {
                Trace.TraceInformation("File Not Exist. " + _filePath + "No Need to proceed.");

                return null;
            }

            // Acquired outside the try block, so the finally block never releases a mutex this
            // thread did not obtain.
            SynchronizationHelper.WaitOneAbandonSafe(mutex);
            try
            {
                using (var storage = new SerializableObjectStorage<Tenant>(_filePath, new XmlObjectSerializer <Tenant>()))
                {
                    return storage.Read();
                }
            }
            finally
            {
                this.mutex.ReleaseMutex();
                Trace.TraceInformation("TenantStorage.GetTenant() executed.");
            }
        }

        /// <summary>
        /// Unlike GetTenant, there is no existence check and the mutex is always taken. The trace
        /// after the finally block runs only when the write succeeded, because an exception skips
        /// it.
        /// </summary>
        public void SaveTenant(Tenant tenant)
        {
            Trace.TraceInformation("TenantStorage.SaveTenant() called."); 

            SynchronizationHelper.WaitOneAbandonSafe(mutex);
            try
            {
                using (var storage = new SerializableObjectStorage<Tenant>(_filePath, new XmlObjectSerializer<Tenant>()))
                {
                    storage.Write(tenant);
                }
            }
            finally
            {
                this.mutex.ReleaseMutex();
            }

            Trace.TraceInformation("TenantStorage.SaveTenant() executed."); 
        }
    }
}
