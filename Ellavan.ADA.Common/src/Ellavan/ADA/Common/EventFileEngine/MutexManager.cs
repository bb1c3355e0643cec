/*
 * Opens, creates, acquires, releases and closes named operating-system mutexes and semaphores so
 * that separate threads or processes can coordinate. Every public method derives the object's name
 * through GetFullName from a level, a MutexPrefixes value and a caller-supplied name, so both
 * sides must pass the same three values to reach the same object. The open-or-create helpers try
 * OpenExisting first and fall back to the constructor, which attaches an access rule granting the
 * Everyone group full control. Each call works on a fresh handle kept in a local, no handle is
 * cached between calls, and nearly every failure is logged through Trace and reported as null, -1
 * or false instead of thrown.
 */
using Ellavan.Common.Services;
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;


namespace Ellavan.ADA.Common.EventFileEngine
{
    /// <summary>
    /// All members are static and the only state is the constant global-namespace prefix; the
    /// objects themselves live in the operating system, not in this class.
    /// </summary>
    public class MutexManager
    {

        // We could use the Global\ prefix within Terminal Services environments so that applications can communicate across session boundaries.
        // However, note that named objects in the "Global\" space persist machine-wide until the machine is rebooted. Therefore, as a best practice,
        // use Global\ only when necessary.
        private static readonly string _globalPrefix = @"Global\";

        #region Mutex

        /// <summary>
        /// Returns null both when no object of that name exists and when opening fails for another
        /// reason such as missing access rights; only the second case is logged.
        /// </summary>
        public static Mutex OpenExistingMutex(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)

        {
            Mutex mutex = null;
            string mutexName = GetFullName(name, mutexLevel, mutexPrefix);
            try
            {
                mutex = Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return null;
            }
            catch (Exception e)
            {
                Trace.TraceWarning(@"Exception while OpenExisting mutex [{0}] -> {1}", new object[] { mutexName, e.ToString() });
            }
            return mutex;
        }

        /// <summary>
        /// Same as the overload below, with the isNew flag discarded.
        /// </summary>
        public static Mutex CreateMutex(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)
        {
            bool isNew = false;
            return CreateMutex(name, mutexLevel, mutexPrefix, out isNew);
        }

        /// <summary>
        ///  Allow all access to the mutex object.  
        ///  You should do this carefully if the mutex is critical for system security,  
        ///  because it will allow any authenticated account to grant itself access to  
        ///  the mutex and potentially interfere with the application.
        /// </summary>
        /// <param name="isNew"> When the method returns, true if a local mutex was created,
        /// or false if the specified named mutex already existed.</param>
        /// <returns>Created mutex</returns>
        public static Mutex CreateMutex(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix, out bool isNew)
        {
            // initiallyOwned is false, so creating never acquires the mutex; OwnMutex or WaitOne
            // must be used to take it. If the name already exists the constructor opens that mutex
            // and isNew comes back false.
            Mutex mutex = null;
            isNew = false;
            string mutexName = GetFullName(name, mutexLevel, mutexPrefix);
            try
            {
                mutex = new Mutex(false, mutexName, out isNew);
                // If applying the access rule throws, the exception is logged but the mutex built
                // on the line above is still returned.
                mutex.SetAccessControl(CreateMutexSecurityAllowAccessEveryone());
            }
            catch (Exception e)
            {
                Trace.TraceWarning(@"Exception while create mutex [{0}] -> {1}",
                          new object[] { mutexName, e.ToString() });
            }
            return mutex;
        }

        public static Mutex OpenCreateMutex(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)
        {
            Mutex mutex = null;
            string mutexName = GetFullName(name, mutexLevel, mutexPrefix);
            // Opening first avoids constructing when the object exists; if another process creates
            // it between the two calls, the constructor opens that one instead.
            mutex = OpenExistingMutex(name, mutexLevel, mutexPrefix);
            if (mutex == null)
            {
                mutex = CreateMutex(name, mutexLevel, mutexPrefix);
            }
            return mutex;
        }

        /// <summary>
        /// Открывает(если существует), или создает мьютекс, и запрашивает его освобождения
        /// </summary>
        /// <param name="name">имя мьютекса</param>
        public static void OwnMutex(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)
        {
            // Acquires the mutex for the calling thread, blocking with no timeout until it is
            // free. Ownership belongs to the thread, not to this handle, so the later ReleaseMutex
            // call must come from the same thread even though it opens a different handle.
            Mutex mutex = OpenCreateMutex(name, mutexLevel, mutexPrefix);
            if (mutex != null)
            {
                try
                {
                    Trace.TraceInformation(@"WaitForMutex->Wait for mutex[{0}]", new object[] { GetFullName(name, mutexLevel, mutexPrefix) });
                    // If the previous owner exited without releasing, WaitOne throws
                    // AbandonedMutexException; the catch below only logs it, yet the calling
                    // thread does own the mutex at that point.
                    mutex.WaitOne();
                    Trace.TraceInformation(@"WaitForMutex->mutex[{0}] realise", new object[] { GetFullName(name, mutexLevel, mutexPrefix) });
                }
                catch (Exception e)
                {
                    Trace.TraceWarning(@"Exception while own mutex [{0}] -> {1}",
                              new object[] { name, e.ToString() });
                }

            }
            else
            {
                Trace.TraceWarning(@"OwnMutex [{0}] null", new object[] { name });
            }
            return;
        }

        /// <summary>
        /// Открывает существующий мьютекс и освобождает его
        /// </summary>
        /// <param name="name">имя мьютекса</param>
        public static void ReleaseMutex(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)
        {
            // Releases one level of ownership through a newly opened handle. This succeeds only on
            // the thread that acquired the mutex, otherwise ReleaseMutex throws and the exception
            // is logged; a thread that acquired it several times must release it as many times.
            Mutex mutex = OpenExistingMutex(name, mutexLevel, mutexPrefix);
            if (mutex != null)
            {
                try
                {
                    Trace.TraceInformation(@"ReleaseMutex->Wait for mutex[{0}]", new object[] { GetFullName(name, mutexLevel, mutexPrefix) });
                    mutex.ReleaseMutex();
                    Trace.TraceInformation(@"ReleaseMutex->mutex[{0}] realize", new object[] { GetFullName(name, mutexLevel, mutexPrefix) });
                }
                catch (Exception e)
                {
                    Trace.TraceWarning(@"ReleaseMutex Exception while realize mutex [{0}] -> {1}", new object[] { name, e.ToString() });
                }
            }
            else
            {
                Trace.TraceWarning(@"ReleaseMutex [{0}] null", new object[] { name });
            }
            return;
        }

        /// <summary>
        /// Закрывает мьютекс, если он существует
        /// </summary>
        /// <param name="name">имя мьютекс</param>
        public static void CloseMutex(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)
        {
            string mutexName = GetFullName(name, mutexLevel, mutexPrefix);
            // Close disposes only the handle this method just opened; it neither releases
            // ownership nor removes the named object, which lives on while any other handle to it
            // is open.
            Mutex mutex = OpenExistingMutex(name, mutexLevel, mutexPrefix);
            if (mutex != null)
            {
                try
                {
                    Trace.TraceInformation(@"CloseMutex [{0}]", new object[] { mutexName });
                    mutex.Close();
                    Trace.TraceInformation(@"Closed existing mutex [{0}]", new object[] { mutexName });
                    return;
                }
                catch (Exception e)
                {
                    Trace.TraceWarning(@"CloseMutex Exception while close mutex [{0}] -> {1}", new object[] { mutexName, e.ToString() });
                }
            }
            else
            {
                Trace.TraceWarning(@"CloseMutex [{0}] null", new object[] { mutexName });
            }
        }

        /// <summary>
        /// Ждем освобождения мьютекса
        /// </summary>
        public static void WaitForMutex(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)
        {
            // Works as a barrier: when the mutex exists, the thread takes it as soon as the
            // current owner lets go and hands it back at once; when no such mutex exists it
            // returns without waiting.
            Mutex mutex = null;
            string mutexName = GetFullName(name, mutexLevel, mutexPrefix);
            try
            {
                Trace.TraceInformation(@"WaitForMutex [{0}]", new object[] { GetFullName(name, mutexLevel, mutexPrefix) });
                mutex = OpenExistingMutex(name, mutexLevel, mutexPrefix);
                if (mutex != null)
                {
                    Trace.TraceInformation(@"WaitForMutex->Open existing mutex[{0}]", new object[] { mutexName });
                    try
                    {
                        mutex.WaitOne();
                    }
                    catch (AbandonedMutexException)
                    {
                        Trace.TraceInformation(@"WaitForMutex -> AbandonedMutexException [{0}]", new object[] { mutexName });
                    }
                    // Runs after both a normal and an abandoned wait, since in both cases this
                    // thread now owns the mutex; without it the mutex would stay held by this
                    // thread.
                    mutex.ReleaseMutex();
                    Trace.TraceInformation(@"WaitForMutex-> mutex[{0}] realise", new object[] { mutexName });
                }
                else
                {
                    Trace.TraceInformation(@"WaitForMutex->  mutex[{0}] realise", new object[] { mutexName });
                }
            }
            catch (Exception e)
            {
                // Failures, including a release that throws, are logged and the method returns
                // normally.
                Trace.TraceWarning(@"WaitForMutex Exception [{0}] -> {1}", new object[] { mutexName, e.ToString() });
            }
        }
        #endregion

        #region Semaphore semaphore

        /// <summary>
        /// Same pattern as OpenExistingMutex: null when the name does not exist or cannot be
        /// opened, logged only in the second case.
        /// </summary>
        public static Semaphore OpenExistingSemaphore(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)
        {
            Semaphore semaphore = null;
            string semaphoreName = GetFullName(name, mutexLevel, mutexPrefix);
            try
            {
                semaphore = Semaphore.OpenExisting(semaphoreName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // semaphore не существует
                return null;
            }
            catch (Exception e)
            {
                Trace.TraceWarning(@"Exception while OpenExisting semaphore [{0}] -> {1}", new object[] { semaphoreName, e.ToString() });
            }
            return semaphore;

        }

        /// <summary>
        /// Same as the overload below, with the isNew flag discarded.
        /// </summary>
        public static Semaphore CreateSemaphore(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix, int initialCount, int maxCount)
        {
            bool isNew = false;
            return CreateSemaphore(name, mutexLevel, mutexPrefix, initialCount, maxCount, out isNew);
        }

        public static Semaphore CreateSemaphore(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix, int initialCount, int maxCount, out bool isNew)
        {
            // When the named semaphore already exists, the constructor opens it and ignores
            // initialCount and maxCount, so the counts only matter for whichever process creates
            // it first. Invalid counts make the constructor throw, which is logged here and yields
            // null; a failure in SetAccessControl still returns the constructed semaphore.
            Semaphore semaphore = null;
            isNew = false;
            string semaphoreName = GetFullName(name, mutexLevel, mutexPrefix);
            try
            {
                semaphore = new Semaphore(initialCount, maxCount, semaphoreName, out isNew);
                semaphore.SetAccessControl(CreateSemaphoreSecurityAllowAccessEveryone());
            }
            catch (Exception e)
            {
                Trace.TraceWarning(@"Exception while create semaphore [{0}] -> {1}",
                          new object[] { semaphoreName, e.ToString() });
            }
            return semaphore;
        }

        public static Semaphore OpenCreateSemaphore(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix, int initialCount, int maxCount)
        {
            Semaphore semaphore = null;
            string semaphoreName = GetFullName(name, mutexLevel, mutexPrefix);
            // Open first, create only when nothing is found; the counts are used only on the
            // create path.
            semaphore = OpenExistingSemaphore(name, mutexLevel, mutexPrefix);
            if (semaphore == null)
            {
                semaphore = CreateSemaphore(name, mutexLevel, mutexPrefix, initialCount, maxCount);
            }
            return semaphore;
        }

        public static void OwnSemaphore(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix, int initialCount, int maxCount)
        {
            // WaitOne takes one unit of the count and blocks with no timeout while the count is
            // zero. A semaphore has no owning thread, so the matching ReleaseSemaphore may come
            // from any thread or process.
            Semaphore semaphore = OpenCreateSemaphore(name, mutexLevel, mutexPrefix, initialCount, maxCount);
            if (semaphore != null)
            {
                try
                {
                    Trace.TraceInformation(@"WaitForSemaphore->Wait for semaphore[{0}]", new object[] { GetFullName(name, mutexLevel, mutexPrefix) });
                    semaphore.WaitOne();
                    Trace.TraceInformation(@"WaitForSemaphore->semaphore[{0}] realise", new object[] { GetFullName(name, mutexLevel, mutexPrefix) });
                }
                catch (Exception e)
                {
                    Trace.TraceWarning(@"Exception while own semaphore [{0}] -> {1}",
                              new object[] { name, e.ToString() });
                }

            }
            else
            {
                Trace.TraceWarning(@"OwnSemaphore null");
            }
            return;
        }

        public static int ReleaseSemaphore(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)
        {
            // Returns the count as it was before this release, or -1 when the semaphore cannot be
            // opened or Release throws, for example SemaphoreFullException when the count is
            // already at its maximum. Example: maxCount 3 and one holder give a count of 2, so the
            // call returns 2 and leaves the count at 3.
            Semaphore semaphore = OpenExistingSemaphore(name, mutexLevel, mutexPrefix);
            int current = -1;
            if (semaphore != null)
            {
                try
                {
                    Trace.TraceInformation(@"ReleaseSemaphore->Wait for semaphore[{0}]", new object[] { GetFullName(name, mutexLevel, mutexPrefix) });
                    current = semaphore.Release();
                    Trace.TraceInformation(@"ReleaseSemaphore->semaphore[{0}] realize", new object[] { GetFullName(name, mutexLevel, mutexPrefix) });
                }
                catch (Exception e)
                {
                    Trace.TraceWarning(@"ReleaseSemaphore Exception while realize semaphore [{0}] -> {1}", new object[] { name, e.ToString() });
                }
            }
            else
            {
                Trace.TraceWarning(@"ReleaseMutex null");
            }
            return current;

        }

        public static void CloseSemaphore(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix, int current, int max)
        {
            // The handle opened here is closed only when the caller's current equals max; any
            // other pair is only traced. As with CloseMutex, closing this handle does not remove
            // the named object while other handles to it remain.
            string semaphoreName = GetFullName(name, mutexLevel, mutexPrefix);
            Semaphore semaphore = OpenExistingSemaphore(name, mutexLevel, mutexPrefix);
            if (semaphore != null)
            {
                if (current == max)
                {
                    try
                    {
                        Trace.TraceInformation(@"ReleaseSemaphore [{0}]", new object[] { semaphoreName });
                        semaphore.Close();
                        Trace.TraceInformation(@"Closed existing semaphore [{0}]", new object[] { semaphoreName });
                        return;
                    }
                    catch (Exception e)
                    {
                        Trace.TraceWarning(@"ReleaseSemaphore Exception while close semaphore [{0}] -> {1}", new object[] { name, e.ToString() });
                    }
                }
                else
                {
                    Trace.TraceInformation(@"[{0}] > 0)[{1}]", new object[] { current.ToString(), max.ToString() });
                }
            }
            else
            {
                Trace.TraceWarning(@"CloseMutex [{0}] null", new object[] { semaphoreName });
            }
        }

        public static bool WaitForSemaphore(string name, MutexLevel mutexLevel, MutexPrefixes mutexPrefix, int initialCount, int maxCount, int minutes)
        {
            // Waits up to the given number of minutes until no one holds the named semaphore.
            // Returns true once that is observed or once this call itself created the semaphore,
            // and false on timeout or on an exception outside the loop's own handling.
            string semaphoreName = GetFullName(name, mutexLevel, mutexPrefix);
            try
            {
                Trace.TraceInformation(@"WaitForSemaphore [{0}]", new object[] { semaphoreName });
                Semaphore semaphore = null;
                bool isNew = false, isTimeout = false;
                // Start time is taken in UTC so daylight-saving shifts of local time do not
                // distort the elapsed time.
                DateTime dtBegin = DateTime.Now.ToUniversalTime();
                
                // Each pass calls CreateSemaphore: isNew true means the name did not exist, which
                // ends the loop at once. Otherwise the existing object is probed and, if still
                // held, the thread sleeps and tries again.
                while (!isNew && !isTimeout)
                {
                    semaphore = CreateSemaphore(name, mutexLevel, mutexPrefix, initialCount, maxCount, out isNew);
                    Trace.TraceInformation(@"WaitForSemaphore->Create semaphore[{0}], new {1}", new object[] { semaphoreName, isNew.ToString() });
                    if (!isNew)
                    {
                        try
                        {
                            // The remaining budget is the full span minus time already spent,
                            // clamped at zero so WaitOne then only polls. Example: minutes 2 after
                            // 30 seconds of looping gives a 90-second wait.
                            TimeSpan remaining = TimeSpan.FromMinutes(minutes) - (DateTime.Now.ToUniversalTime() - dtBegin);
                            // Taking one unit and handing it straight back shows whether anyone
                            // else holds the semaphore: Release returns the count before it, so
                            // maxCount - 1 means the count was full before this probe. Example:
                            // maxCount 3 and no holders go 3 to 2, Release returns 2 = 3 - 1; with
                            // one other holder it goes 2 to 1, Release returns 1 and waiting
                            // continues. && keeps Release from running after a timed-out wait.
                            if (semaphore.WaitOne(remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero) && semaphore.Release() == maxCount - 1)
                            {
                                Trace.TraceInformation(@"WaitForSemaphore -> semaphore[{0}] close.", new object[] { semaphoreName });
                                isNew = true;
                            }
                        }
                        catch (AbandonedMutexException)
                        {
                            Trace.TraceInformation(@"WaitForSemaphore -> AbandonedMutexException [{0}] close", new object[] { semaphoreName });
                            // This exception is handled the same way as a free semaphore, ending
                            // the loop with true.
                            isNew = true;
                        }
                        catch (Exception e1)
                        {
                            // Any other failure, including a null handle from a failed
                            // CreateSemaphore, is logged and the loop moves on to the timeout
                            // check.
                            Trace.TraceWarning(@"WaitForSemaphore Exception [{0}] -> {1}", new object[] { semaphoreName, e1.ToString() });
                        }
                        if (!isNew)
                        {
                            // Elapsed time is checked after each unsuccessful probe; with minutes
                            // zero or below the first failed probe already times out, so at most
                            // one poll is made.
                            if ((DateTime.Now.ToUniversalTime() - dtBegin).TotalMinutes >= minutes)
                            {
                                isTimeout = true;
                                Trace.TraceInformation(@"WaitForSemaphore -> semaphore[{0}] timeout ==> create new", new object[] { semaphoreName });
                            }
                            else
                            {
                                // Fixed 6-second pause between probes; a semaphore freed during
                                // the pause is noticed only on the next pass.
                                System.Threading.Thread.Sleep(6000);
                            }
                        }
                    }

                }
                // Closes the handle from the final pass before reporting success; when this call
                // created the semaphore and no other handle is open, closing it removes the named
                // object.
                if (isNew)
                {
                    if (semaphore != null)
                        semaphore.Close();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Trace.TraceWarning(@"WaitForSemaphore Exception [{0}] -> {1}", new object[] { semaphoreName, e.ToString() });
                return false;
            }
        }

        #endregion

        #region Utilites

        /// <summary>
        /// Concatenates, with no separator, the optional Global\ prefix, the enum's ToString text
        /// for mutexPrefix and the caller's name. Example: level Global, a prefix member P and name
        /// abc give Global\Pabc; any other level gives Pabc, which falls in the default namespace.
        /// Mutexes and semaphores are named by the same scheme.
        /// </summary>
        private static string GetFullName(string guid, MutexLevel mutexLevel, MutexPrefixes mutexPrefix)
        {
            string guidName = string.Empty;
            if (mutexLevel == MutexLevel.Global)
                guidName = _globalPrefix;

            guidName += mutexPrefix.ToString();
            guidName += guid;
            return guidName;
        }

        
        /// <summary>
        /// Grant All Access to a Mutex or Other Named Object 
        /// </summary>
        public static SemaphoreSecurity CreateSemaphoreSecurityAllowAccessEveryone()
        {
            // Wraps the Everyone rule below in a SemaphoreSecurity object that CreateSemaphore
            // applies through SetAccessControl.
            SemaphoreSecurity semaphoreSecurity = new SemaphoreSecurity();
            semaphoreSecurity.AddAccessRule(CreateSemaphoreEveryoneAccessRule());
            return semaphoreSecurity; 
        }
        /// <summary>
        /// Grant All Access to a Mutex or Other Named Object 
        /// </summary>
        public static SemaphoreAccessRule CreateSemaphoreEveryoneAccessRule()
        {
        
              // WorldSid is the well-known Everyone SID; the domain argument may be null because
              // that SID does not depend on a domain.
              return new SemaphoreAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null), 
                    SemaphoreRights.FullControl, AccessControlType.Allow); 
        }
            #endregion

        /// <summary>
        /// Grant All Access to a Mutex or Other Named Object 
        /// </summary>
        public static MutexSecurity CreateMutexSecurityAllowAccessEveryone()
        {
            // Mutex counterpart of CreateSemaphoreSecurityAllowAccessEveryone, applied by
            // CreateMutex through SetAccessControl.
            MutexSecurity mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(CreateMutexEveryoneAccessRule());
            return mutexSecurity; 
        }
        /// <summary>
        /// Grant All Access to a Mutex or Other Named Object 
        /// </summary>
        public static MutexAccessRule CreateMutexEveryoneAccessRule()
        {
              // Same Everyone full-control rule as for semaphores, expressed with MutexRights.
              return new MutexAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null), 
                    MutexRights.FullControl, AccessControlType.Allow); 
        }
    }
}
