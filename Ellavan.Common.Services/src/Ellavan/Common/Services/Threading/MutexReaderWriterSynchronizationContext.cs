/*
 * Provides a reader-writer interface over one named system-wide mutex, so read and write locks
 * exclude each other and readers also exclude readers. The constructor builds the mutex name from
 * the resource name and a fixed GUID, then opens the mutex or creates it if it is missing.
 * Entering sets the mode flag, waits on the mutex and keeps the flag only if the wait succeeded.
 * Exiting clears both flags and releases the mutex.
 */
#region Usings

using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Threading;
using Ellavan.Common.Services.Time;

#endregion

namespace Ellavan.Common.Services.Threading
{
    public class MutexReaderWriterSynchronizationContext : IReaderWriterSynchronizationContext, IDisposable
    {
        #region Constructors

        /// <summary>
        /// The GUID goes into the mutex name, so every instance for the same resource name, in any
        /// process, opens the same mutex.
        /// </summary>
        private readonly Guid m_resourceID = new Guid("453E9F0A-7E23-41d5-980C-1F161FF01298");
        private Mutex m_mutex;

        public MutexReaderWriterSynchronizationContext(string resourceName)
        {
            // Every "Global\" is removed here and CreateMutexName adds the prefix back, so
            // "Global\Db" and "Db" map to the same mutex.
            m_name = resourceName.Replace("Global\\", string.Empty);
            m_mutexName = CreateMutexName();

            Initialize();
        }

        #endregion

        #region Methods

        private void Initialize()
        {
            try
            {
                m_mutex = Mutex.OpenExisting(m_mutexName);                
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                TraceHelper.TraceVerbose("Mutex {0} occured WaitHandleCannotBeOpenedException exception: {1}", m_mutexName, ex.Message);
                bool created;
                m_mutex = SynchronizationHelper.CreateAllowEveryoneMutex(m_mutexName, out created);
                Trace.TraceInformation("Mutex [{0}] has been created [{1}] ", m_mutexName, created);
            }
        }

        private string CreateMutexName()
        {
            string format = @"Global\{0}-{1}-{2}";
            var companyName = "AccessAnalyzer";
            return string.Format(format, companyName, m_name, m_resourceID);
        }

        #endregion

        #region Properties

        private readonly string m_name;

        public bool IsReadLock
        {
            get { return m_isReadLock; }
        }

        private void SetIsReadLock(bool value)
        {
            m_isReadLock = value;
        }

        public bool IsWriteLock
        {
            get { return m_isWriteLock; }
        }

        private void SetIsWriteLock(bool value)
        {
            m_isWriteLock = value;
        }

        private readonly string m_mutexName;
        private bool m_isReadLock;
        private bool m_isWriteLock;

        #endregion

        #region IReaderWriterSynchronizationContext Members

        #region EnterReadLock

        public void EnterReadLock()
        {
            // Timeout.Infinite is -1; the result is discarded, so a failed wait shows only as
            // IsReadLock staying false.
            TryEnterReadLock(Timeout.Infinite);
        }

        #endregion

        #region EnterWriteLock

        public void EnterWriteLock()
        {
            TryEnterWriteLock(Timeout.Infinite);
        }

        #endregion

        #region TryEnterLock

        private bool TryEnterLock(int timeout, bool isRead)
        {            
            return TryEnterLock(TimeSpanTimeout.FromMilliseconds(timeout), isRead);
        }

        private bool TryEnterLock(TimeSpan timeout, bool isRead)
        {
            // An instance holds at most one lock at a time. Entering again in either mode throws
            // before any wait, so the lock is not reentrant.
            if (IsReadLock) throw new Exception("Lock has been entered already as read");
            if (IsWriteLock) throw new Exception("Lock has been entered already as write");

            if (isRead)
            {
                // The flag is set before the wait, so IsReadLock or IsWriteLock reads true while
                // the call is still blocked; afterwards the flag takes the wait result.
                SetIsReadLock(true);
            }
            else
            {
                SetIsWriteLock(true);
            }

            // Mutex ownership belongs to the waiting thread, so the matching Exit call must run on
            // that same thread; ReleaseMutex from another thread throws ApplicationException.
            bool result = SynchronizationHelper.WaitOneAbandonSafe(m_mutex, timeout);

            if (isRead)
            {
                SetIsReadLock(result);
            }
            else
            {
                SetIsWriteLock(result);
            }

            return result;
        }

        #endregion

        #region TryEnterReadLock

        public bool TryEnterReadLock(int timeout)
        {
            return TryEnterLock(timeout, true);
        }

        public bool TryEnterReadLock(TimeSpan timeout)
        {
            return TryEnterLock(timeout, true);
        }

        #endregion

        #region TryEnterWriteLock

        public bool TryEnterWriteLock(int timeout)
        {
            return TryEnterLock(timeout, false);
        }

        public bool TryEnterWriteLock(TimeSpan timeout)
        {
            return TryEnterLock(timeout, false);
        }

        #endregion

        public void ExitReadLock()
        {
            ExitLock();
        }

        public void ExitWriteLock()
        {
            ExitLock();
        }

        // Both modes hold the same mutex, so leaving either one releases it.
        private void ExitLock()
        {
            SetIsReadLock(false);
            SetIsWriteLock(false);
            m_mutex.ReleaseMutex();
        }

        public void Dispose()
        {
            if (m_mutex == null) return;
            m_mutex.Close();
        }

        #endregion
    }
}
