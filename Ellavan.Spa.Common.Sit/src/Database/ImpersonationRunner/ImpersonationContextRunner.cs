/*
 * Produces delegates that run an action under an impersonation token fetched from the provider for
 * a user, domain and server. A set of managed thread IDs, guarded by a private monitor lock,
 * records the threads currently inside an impersonated action. A nested call on such a thread runs
 * directly under the impersonation already active, while an outer call creates the token context
 * and registers the thread through ThreadRestrictionsLock until the action ends.
 */
using Common.Logging;
using System;
using System.Threading;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Database;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Database.ImpersonationRunner
{
    internal class ImpersonationContextRunner : IImpersonationContextRunner
    {
        readonly ILockPolicy lockPolicy;

        /// <summary>
        /// Read and changed from several threads; every access goes through lockPolicy.
        /// </summary>
        readonly ICollection<int> runningOnThreads;

        readonly IContextProvider<string, string, string, ImpersonationToken> impersonationTokenProvider;

        public ImpersonationContextRunner(
            IContextProvider<string, string, string, ImpersonationToken> impersonationTokenProvider)
        : this()
        {
            this.impersonationTokenProvider = Throw.IfNullElseReturn(impersonationTokenProvider, "impersonationTokenProvider");
        }

        ImpersonationContextRunner()
        {
            runningOnThreads = new HashSet<int>();
            lockPolicy = new MonitorResourceLock();
        }

        /// <summary>
        /// Returns null when impersonation is off, so the caller must check for null and run
        /// actions itself; the account is split into domain and user once, when the delegate is
        /// built.
        /// </summary>
        public Action<Action> GetImpersonationContextRunner( bool impersonateUpload, string accountName, string serverName )
        {
            if (!impersonateUpload)
            {
                return null;
            }

            ImpersonateHelper.SplitDomain( accountName, out string domain, out string username );

            // The split user name is what InvokeActionWithImpersonation receives as its
            // accountName parameter.
            return (flushAction) => InvokeActionWithImpersonation( flushAction, username, domain, serverName );
        }

        void InvokeActionWithImpersonation( Action action, string accountName, string domain, string serverName)
        {
            // A nested call from inside the action reuses the active impersonation instead of
            // fetching another token and registering the thread a second time.
            if (IsRunningInCurrentThread())
            {
                action();
            }
            else
            {
                // The thread is registered only after the token context exists and unregistered
                // before it is disposed, so the set never lists a thread whose impersonation has
                // ended.
                using (var ctx = new ImpersonationTokenContext( impersonationTokenProvider.Get( accountName, domain, serverName )))
                {
                    using (new ThreadRestrictionsLock( this ))
                    {
                        action();
                    }
                }
            }
        }

        sealed class ThreadRestrictionsLock : IDisposable
        {
            readonly ImpersonationContextRunner owner;

            public ThreadRestrictionsLock( ImpersonationContextRunner owner )
            {
                // A HashSet would silently ignore a duplicate ID, and the inner Dispose would then
                // unregister the thread while the outer action is still running.
                if (owner.IsRunningInCurrentThread())
                {
                    throw new InvalidOperationException( "Internal error: ImpersonationWithTokenContextRunner is used recursively (likely from multiple threads)" );
                }

                this.owner = owner;
                owner.RememberAsRunningInCurrentThread();
            }

            public void Dispose()
            {
                owner.UnregisterCurrentThread();
            }
        }

        bool IsRunningInCurrentThread()
        {
            bool answer = default(bool);
            using( new AutoLock(lockPolicy))
            {
                answer = runningOnThreads.Contains(Thread.CurrentThread.ManagedThreadId);
            }
            return answer;
        }

        void RememberAsRunningInCurrentThread()
        {
            using (new AutoLock(lockPolicy))
            {
                runningOnThreads.Add(Thread.CurrentThread.ManagedThreadId);
            }
        }

        void UnregisterCurrentThread()
        {
            using (new AutoLock(lockPolicy))
            {
                runningOnThreads.Remove(Thread.CurrentThread.ManagedThreadId);
            }
        }
    }
}
