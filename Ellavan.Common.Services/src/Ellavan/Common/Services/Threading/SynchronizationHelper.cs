/*
 * Helpers for cross-process synchronization with named kernel objects. The mutex, semaphore and
 * event helpers grant full control to the world SID, so processes running under other accounts can
 * open the same named object. SynchronousRun creates such a mutex, waits for it, runs the action
 * while holding it and releases it in finally. The WaitOneAbandonSafe overloads treat a wait that
 * ends on an abandoned mutex as acquired instead of letting it throw.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Ellavan.Common;

namespace Ellavan.Common.Services.Threading {
    public static class SynchronizationHelper {
        public static string CreateGlobalWaitHandleName(string mutexName) {
            // The Global\ prefix places the name in the system-wide namespace, shared across
            // sessions, rather than in the per-session one.
            return string.Format(@"Global\{0}", mutexName);
        }

        /// <summary>
        /// Synchronizes the execution of a shared code segment between processes.
        /// </summary>
        /// <param name="action">The action to execute which has to be synchronized.</param>
        /// <param name="mutexName">The synchronization named mutex name.</param>
        /// <param name="throwOnError">Specifies whether the method shoud throw an exception if any occured.</param>
        public static void SynchronousRun(Action action, string mutexName, bool throwOnError = false) {
            ThrowHelper.ThrowIfNull(action, "action");
            ThrowHelper.ThrowIfNullOrEmpty(mutexName, "mutexName");

            // Delegates with an infinite wait, so the call blocks until the mutex is free.
            SynchronousRun(action, mutexName, TimeSpanTimeout.InfiniteTimeSpan, throwOnError);
        }

        public static void SynchronousRun(Action action, string mutexName, TimeSpan timeout,
            bool throwOnError = false) {
            ThrowHelper.ThrowIfNull(action, "action");
            ThrowHelper.ThrowIfNullOrEmpty(mutexName, "mutexName");

            System.Diagnostics.Trace.TraceInformation(@"Enter start inter-process synchronization - " + mutexName);
            Mutex namedMutex = null;
            var acquired = false;
            try {
                namedMutex = new Mutex(false, mutexName);
                // mutexName is used exactly as given. Callers that need a global name must prefix
                // it themselves, for example with CreateGlobalWaitHandleName.
                namedMutex = CreateAllowEveryoneMutex(mutexName);
                // A false return means the timeout passed without gaining ownership. The
                // TimeoutException then reaches the catch below like any error from the action.
                if (!WaitOneAbandonSafe(namedMutex, timeout)) {
                    throw new TimeoutException(ResourceStrings.GetThirdString());
                }

                // Set only after ownership is gained, so the finally block releases only a mutex
                // this thread holds. ReleaseMutex on a mutex the thread does not own throws.
                acquired = true;
                action();
            } catch (Exception e) {
                System.Diagnostics.Trace.TraceError("Error in SynchronousRun - {0}; {1}", mutexName ?? string.Empty, e);
                if (throwOnError) {
                    throw;
                }
            } finally {
                if (namedMutex != null && acquired) {
                    namedMutex.ReleaseMutex();
                }

                System.Diagnostics.Trace.TraceInformation(@"Enter end inter-process synchronization - " + mutexName);
            }
        }

        public static void WaitOneAbandonSafe(Mutex waitHandle) {
            try {
                // An AbandonedMutexException here means the previous owner ended without
                // releasing. This thread still gets ownership, so the exception is logged and the
                // method returns normally.
                waitHandle.WaitOne();
            } catch (AbandonedMutexException) {
                const string errorMessage =
                    "Current thread owns mutex that is abandoned and now owned by wait handle thread.";
                System.Diagnostics.Trace.TraceInformation($@"Ignoring {nameof(AbandonedMutexException)}: {errorMessage}");
            }
        }

        /// <summary>
        /// Returns the WaitOne result, which is false on timeout. For an abandoned mutex the wait
        /// has still granted ownership, hence the true in the catch.
        /// </summary>
        public static bool WaitOneAbandonSafe(WaitHandle waitHandle, TimeSpan timeout) {
            try {
                return waitHandle.WaitOne(timeout);
            } catch (AbandonedMutexException) {
                const string errorMessage =
                    "Current thread owns mutex that is abandoned and now owned by wait handle thread.";
                System.Diagnostics.Trace.TraceInformation($@"Ignoring {nameof(AbandonedMutexException)}: {errorMessage}");
                return true;
            }
        }

        public static Mutex CreateAllowEveryoneMutex(string name) {
            bool val;
            return CreateAllowEveryoneMutex(name, out val);
        }

        public static Mutex CreateAllowEveryoneMutex(string name, out bool createdNew) {
            // The mutex is not initially owned. createdNew reports whether this call made the
            // mutex or opened an existing one, and the security argument only takes effect when
            // the mutex is created.
            return new Mutex(false, name, out createdNew, GetAllowEveryoneMutexSecurity());
        }

        private static MutexSecurity GetAllowEveryoneMutexSecurity() {
            var secur = new MutexSecurity();
            secur.AddAccessRule(GetAllowEveryoneAccessRule());
            return secur;
        }

        private static MutexAccessRule GetAllowEveryoneAccessRule() {
            return new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl, AccessControlType.Allow
            );
        }

        /// <summary>
        /// Public so callers can pass it when creating a named Semaphore. It carries the same world
        /// full-control rule as the mutex helper.
        /// </summary>
        public static SemaphoreSecurity CreateSemaphoreSecurityFullControlEveryone() {
            var semSec = new SemaphoreSecurity();
            semSec.AddAccessRule(CreateSemaphoreAccessRuleFullControlEveryone());
            return semSec;
        }

        public static SemaphoreAccessRule CreateSemaphoreAccessRuleFullControlEveryone() {
            return new SemaphoreAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                SemaphoreRights.FullControl, AccessControlType.Allow
            );
        }

        public static EventWaitHandle CreateEvent(string name, bool initialState, EventResetMode mode) {
            // Opens the existing event if one has this name; otherwise creates it with
            // initialState and mode.
            var evt = new EventWaitHandle(initialState, mode, name);
            var evtSec = new EventWaitHandleSecurity();
            var ewha = new EventWaitHandleAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                EventWaitHandleRights.FullControl, AccessControlType.Allow
            );
            evtSec.AddAccessRule(ewha);
            // The world full-control rule is applied after creation through SetAccessControl. The
            // mutex helper differs: it passes its security to the constructor.
            evt.SetAccessControl(evtSec);
            return evt;
        }
    }
}
