/*
 * Serves container configurations from a list pushed in through SetList instead of loading them
 * from anywhere. GetConfiguration blocks on a manual-reset event until SetList has run once. After
 * that it returns a snapshot copy. The dictionary is read and replaced only under the same monitor
 * lock, so readers and SetList never interleave. Refresh does nothing, and audit archive settings
 * are not supported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Common.Logging.Factory;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;

namespace Ellavan.Spa.Common.Sit.Deprecated.Adapter
{
    internal class RefrashableConfigurationProviderFixedList : IRefrashableConfigurationProvider, IDisposable
    {
        private readonly Dictionary<Guid, bool> m_ContainersList;
        private readonly ILockPolicy m_LockPolicy;
        private ManualResetEvent m_ResetEvent;
        private readonly int timeOut;

        public RefrashableConfigurationProviderFixedList()
        {
            m_ContainersList = new Dictionary<Guid, bool>();
            m_LockPolicy = new MonitorResourceLock();
            m_ResetEvent = new ManualResetEvent(false);
            // -1 is the infinite timeout for WaitAny, so GetConfiguration waits for as long as it
            // takes SetList to be called for the first time.
            timeOut = -1;
        }
        
        /// <summary>
        /// Returns configuration. If list is not set -> blocks until configuration is set.
        /// </summary>
        public IEnumerable<IContainerConfiguration> GetConfiguration()
        {
            var waitHandles = new WaitHandle[] { m_ResetEvent };
            // The event is manual-reset, so once SetList has set it, it stays set and every later
            // call passes straight through to the lock.
            WaitHandle.WaitAny(waitHandles, timeOut);
            
            using (var _ = new AutoLock(m_LockPolicy))
            {
                // ToList runs inside the lock, so the caller gets its own list that later SetList
                // calls cannot change.
                return m_ContainersList.Select(x => ToContainerConfiguration(x.Key, x.Value)).ToList();
            }
        }

        public void SetList(IDictionary<Guid, bool> list)
        {
            using (var _ = new AutoLock(m_LockPolicy))
            {
                // Clearing and refilling under the lock means a reader sees either the old entries
                // or the new ones, never a mix. Setting the event last releases waiters only after
                // the new entries are in place.
                m_ContainersList.Clear();
                m_ContainersList.AddRange(list);
                m_ResetEvent.Set();
            }
        }

        public event EventHandler ConfigurationHasBeenChanged;

        public void Refresh()
        {
        }

        public void Dispose()
        {
            m_ResetEvent?.Close();
            m_ResetEvent = null;
        }

        public IAuditArchiveSettings GetAuditArchiveSettings()
        {
            // This provider has no audit archive settings, so callers get NotSupportedException.
            throw new NotSupportedException();
        }

        private static IContainerConfiguration ToContainerConfiguration(Guid containerId, bool sitProcessingEnabled)
        {
            return new ContainerConfiguration(containerId, sitProcessingEnabled);
        }
    }
}
