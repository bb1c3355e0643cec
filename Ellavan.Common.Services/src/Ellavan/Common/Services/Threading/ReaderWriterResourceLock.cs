/*
 * Builds a cross-process reader-writer lock from two named system objects: a semaphore with
 * maxReaders slots and a write mutex. A reader takes the mutex, takes one semaphore slot, and
 * releases the mutex, keeping only the slot. A writer takes the mutex and keeps it, which stops
 * new readers at their first step. It then takes and returns a slot until the returned count shows
 * no reader holds one. Each instance tracks its own mode in two flags and holds one lock at a
 * time.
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
    public class ReaderWriterResourceLock : IReaderWriterSynchronizationContext, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Both GUIDs go into the object names: the semaphore name uses m_resourceID and the mutex
        /// name uses m_semaphoreID. m_resourceID has the same value as the GUID in
        /// MutexReaderWriterSynchronizationContext, so for one resource name the semaphore here and
        /// that class's mutex get the same name.
        /// </summary>
        private readonly Guid m_resourceID = new Guid("453E9F0A-7E23-41d5-980C-1F161FF01298");
        private readonly Guid m_semaphoreID = new Guid("E88BFCF1-31DD-4ef3-9609-7BB985857FEF");
        private Semaphore m_semaphore;
        private Mutex m_writeMutex;

        /// <summary>
        /// 011 and 014 give only the resource name: their locks share the default reader count.
        /// </summary>
        public const int DefaultMaxReaders = 10;

        public ReaderWriterResourceLock(string resourceName, int maxReaders = DefaultMaxReaders)
        {
            // Opening an existing semaphore keeps the count it was created with, while the writer
            // compares against m_maxReaders, so every user of one resource name must pass the same
            // maxReaders. With a semaphore made for 10 and an instance given 5, an idle check
            // returns 9, never 4, and the writer loops on.
            m_maxReaders = maxReaders;
            // As in the mutex-only context, every "Global\" is removed, so "Global\Db" and "Db"
            // share the same objects.
            m_name = resourceName.Replace("Global\\", string.Empty);
            
            m_semaphoreName = CreateSemaphoreName();
            m_mutexName = CreateMutexName();

            Initialize();
        }

        #endregion

        #region Methods

        #region Initialize

        private void Initialize()
        {
            try
            {
                m_semaphore = Semaphore.OpenExisting(m_semaphoreName);
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                TraceHelper.TraceVerbose("Semaphore {0} occured WaitHandleCannotBeOpenedException exception: {1}", m_semaphoreName, ex.Message);
                bool created;
                // A new semaphore starts full, with all maxReaders slots free.
                m_semaphore = new Semaphore(m_maxReaders, m_maxReaders, m_semaphoreName, out created, SynchronizationHelper.CreateSemaphoreSecurityFullControlEveryone());
                Trace.TraceInformation("Semaphore [{0}] has been created [{1}] ", m_semaphoreName, created);
            }
            try
            {
                m_writeMutex = Mutex.OpenExisting(m_mutexName);
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                TraceHelper.TraceVerbose("Mutex {0} occured WaitHandleCannotBeOpenedException exception: {1}", m_mutexName, ex.Message);
                bool created;   
                m_writeMutex = SynchronizationHelper.CreateAllowEveryoneMutex(m_mutexName, out created);
                Trace.TraceInformation("Mutex [{0}] has been created [{1}] ", m_mutexName, created);
            }
        }

        #endregion

        #region CreateNames

        private string CreateSemaphoreName()
        {            
            string format = @"Global\{0}-{1}-{2}";
            var companyName = "AccessAnalyzer";
            return string.Format(format, companyName, m_name, m_resourceID);
        }

        private string CreateMutexName()
        {
            string format = @"Global\{0}-{1}-{2}";
            var companyName = "AccessAnalyzer";
            return string.Format(format, companyName, m_name, m_semaphoreID);
        }
        #endregion
        
        #endregion

        #region Properties

        #region IsReadLock

        private bool m_isReadLock;
        public bool IsReadLock
        {
            get { return m_isReadLock; }
        }

        #endregion

        #region IsWriteLock

        private bool m_isWriteLock;
        public bool IsWriteLock
        {
            get { return m_isWriteLock; }
        }

        #endregion

        #region ResourceName

        private readonly string m_name;
        public string ResourceName
        {
            get { return m_name; }
        }

        #endregion

        private readonly string m_mutexName;
        private readonly string m_semaphoreName;
        private readonly int m_maxReaders;

        #endregion

        #region IReaderWriterSynchronizationContext Members

        #region EnterReadLock

        public void EnterReadLock()
        {
            TryEnterReadLock(Timeout.Infinite);
        }

        #endregion

        #region EnterWriteLock

        public void EnterWriteLock()
        {            
            TryEnterWriteLock(Timeout.Infinite);
        }

        #endregion

        #region TryEnterReadLock

        public bool TryEnterReadLock(int millisecondsTimeout)
        {
            // Flags are checked before any wait, so a second enter on the same instance throws
            // instead of blocking.
            if (m_isReadLock) throw new Exception("Lock has been entered already as read");
            if (m_isWriteLock) throw new Exception("Lock has been entered already as write");
            // Set before waiting, so IsReadLock reads true while the call blocks; it ends up
            // holding the result.
            m_isReadLock = true;
            if (millisecondsTimeout == Timeout.Infinite)
            {
                bool result = false;

                // The mutex is held only while taking a slot, so readers pass it one at a time but
                // then hold slots together. A writer that keeps the mutex makes this wait block.
                if (SynchronizationHelper.WaitOneAbandonSafe(m_writeMutex, TimeSpanTimeout.InfiniteTimeSpan))
                {
                    try
                    {
                        result = m_semaphore.WaitOne(Timeout.Infinite, false);
                    }
                    finally
                    {
                        // Released in finally, so a failed or throwing semaphore wait does not
                        // leave the mutex owned by a reader.
                        m_writeMutex.ReleaseMutex();
                    }
                }
                m_isReadLock = result;
                return result;
            }
            else
            {
                var timeTracker = new TimeoutTracker(millisecondsTimeout);
                timeTracker.Start();
                bool result = false;

                // The full timeout goes to the mutex wait. The tracker, paused once the mutex is
                // held, decides whether any of the caller's budget is left for the semaphore wait.
                if (SynchronizationHelper.WaitOneAbandonSafe(m_writeMutex, TimeSpan.FromMilliseconds(millisecondsTimeout)))
                {
                    try
                    {
                        timeTracker.Pause();
                        if(!timeTracker.IsExpired)
                        {
                            Trace.TraceInformation("Start semaphore.WaitOne() on [{0}] RemainingMilliseconds [{1}]", m_semaphoreName, timeTracker.RemainingMilliseconds);
                            result = m_semaphore.WaitOne(timeTracker.RemainingMilliseconds, false);
                        }
                        else
                        {
                            Trace.TraceWarning("We have been waiting too long for [{0}], throw TimoutException", m_semaphoreName);
                        }
                    }
                    finally
                    {
                        m_writeMutex.ReleaseMutex();
                    }
                    if (!result)
                    {
                        Trace.TraceWarning("Timeout has passed, cannot enter readLock on mutexName [{0}]", m_semaphoreName);
                    }

                    m_isReadLock = result;
                    return result;
                }
                Trace.TraceWarning("Cannot enter readLock, cannot acquire Mutex [{0}]", m_mutexName);
                m_isReadLock = false;
                return false;
            }        
        }

        #endregion

        #region TryEnterReadLock

        public bool TryEnterReadLock(TimeSpan timeout)
        {
            // Fractional milliseconds are truncated: 2.5 s becomes 2500 and 1.9 ms becomes 1.
            // Timeout.InfiniteTimeSpan gives -1 and takes the infinite path.
            return TryEnterReadLock((int)timeout.TotalMilliseconds);            
        }

        #endregion

        #region TryEnterWriteLock

        public bool TryEnterWriteLock(int millisecondsTimeout)
        {
            if (m_isReadLock) throw new Exception("Lock has been entered already as read");
            if (m_isWriteLock) throw new Exception("Lock has been entered already as write");
            // Unlike the read path, m_isWriteLock is set only once the lock is held.
            if (millisecondsTimeout == Timeout.Infinite)
            {                 
                if (!SynchronizationHelper.WaitOneAbandonSafe(m_writeMutex, TimeSpanTimeout.InfiniteTimeSpan)) return false;
                bool result = false;
                do
                {
                    try
                    {
                        m_semaphore.WaitOne(Timeout.Infinite, false);
                    }
                    finally
                    {
                        // Release returns the count before it, so m_maxReaders - 1 means the count
                        // stood at m_maxReaders when the writer took its slot, and no reader held
                        // one. With 10 slots and two readers inside, the wait leaves 7 and Release
                        // returns 7. The loop repeats until both readers exit and Release returns
                        // 9.
                        if (m_semaphore.Release() == m_maxReaders - 1)
                        {
                            result = true;
                        }
                    }
                } while (!result);
                // The write mutex stays owned by this thread until ExitWriteLock, which keeps new
                // readers and writers waiting at their first step.
                m_isWriteLock = true;
                return true;
            }
            else
            {
                var timeTracker = new TimeoutTracker(millisecondsTimeout);
                timeTracker.Start();

                // The timed path follows the same steps, but the slot loop checks the tracker each
                // round, and a failed attempt waits 10 ms before the next.
                if (SynchronizationHelper.WaitOneAbandonSafe(m_writeMutex, TimeSpan.FromMilliseconds(millisecondsTimeout)))
                {
                    bool result = false;
                    Trace.TraceInformation("Start m_semaphore.WaitOne() on [{0}] RemainingMilliseconds [{1}]", m_semaphoreName, timeTracker.RemainingMilliseconds);
                    while (!result)
                    {
                        if(timeTracker.IsExpired)
                        {
                            break;
                        }
                        bool acquired = false;
                        try
                        {
                            var msTimeout = timeTracker.RemainingMilliseconds;
                            acquired = m_semaphore.WaitOne(msTimeout, false);
                        }
                        finally
                        {

                            // Release runs only when WaitOne took a slot, so the semaphore count
                            // never rises above what was taken.
                            if (acquired && m_semaphore.Release() == m_maxReaders - 1)
                            {
                                result = true;
                            }
                            else
                            {
                                // The pause also follows a slot that was taken and returned while
                                // readers were still inside, so the check repeats about every 10
                                // ms.
                                Thread.Sleep(10);
                            }
                        }
                    }
                    if (!result)
                    {
                        Trace.TraceWarning("Timeout has passed, cannot enter writeLock on mutexName [{0}]", m_semaphoreName);
                        
                        // On timeout the writer gives up the mutex here; on success it keeps the
                        // mutex for ExitWriteLock.
                        m_writeMutex.ReleaseMutex();
                    }
                    m_isWriteLock = result;
                    return result;
                }
                Trace.TraceWarning("Cannot enter writeLock, cannot acquire Mutex [{0}]", m_mutexName);
                m_isWriteLock = false;
                return false;
            }                
        }

        #endregion

        #region TryEnterWriteLock

        public bool TryEnterWriteLock(TimeSpan timeout)
        {
            return TryEnterWriteLock((int)timeout.TotalMilliseconds); 
        }

        #endregion

        // A reader gives back its semaphore slot; a writer releases the mutex it kept.
        public void ExitReadLock()
        {
            // The flag is not checked, so a call with no slot held still raises the count; past
            // the maximum, Semaphore.Release throws SemaphoreFullException.
            m_semaphore.Release();
            m_isReadLock = false;
        }

        public void ExitWriteLock()
        {
            // Must run on the thread that entered, since ReleaseMutex throws ApplicationException
            // for a thread that does not own the mutex.
            m_writeMutex.ReleaseMutex();
            m_isWriteLock = false;
        }

        public void Dispose()
        {
            // Repeated calls return at once. Close is called directly, with no ExitReadLock or
            // ExitWriteLock first.
            if (m_isDisposed) return;
            m_semaphore.Close();
            m_isReadLock = false;

            m_writeMutex.Close();
            m_isWriteLock = false;

            m_isDisposed = true;
        }

        #endregion

        private bool m_isDisposed;
    }
}
