/*
 * Runs logon-event retention over every logon database of a repository in parallel. The
 * constructor reads the logon settings once to choose read-write-lock or mutex synchronization,
 * and that choice is passed to each session manager it creates. PerformRetention starts one runner
 * per database on a shared thread pool and then waits for all of them. Each runner holds its
 * database's write lock for the whole purge, which removes closed and still-open sessions against
 * separate day-based cutoffs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Registry;

using AsyncTaskRunner = Ellavan.Common.Services.Threading.AsyncTaskRunner;


namespace Ellavan.ADA.Common.Repository
{
    public class LogonDatabaseRetentionPolicy : IRetentionPolicy
    {
        private Repository repository;
        private LogonSessionOptions sessionOptions;

        public LogonDatabaseRetentionPolicy(Repository repository)
        {
            this.repository = repository;
            var settingsStore = new LogonSettingsStore(repository.Common.SettingsDirectory);
            LogonEventsStorage.LogonSettings settings;
            settingsStore.LoadSettings(out settings);
            // UseReadBlockingSync selects the RWLock context, otherwise Mutex; the options are
            // fixed for the life of this object, so a settings change needs a new instance.
            sessionOptions = new LogonSessionOptions { SynchronizationContext = settings.UseReadBlockingSync ? SynchronizationContextType.RWLock : SynchronizationContextType.Mutex };
        }

        public void PerformRetention()
        {
            var runners = new List<AsyncTaskRunner>();
            // The pool's thread count is read from the registry, and the one pool is shared by
            // every runner created below.
            SmartThreadPool threadPool = SmartThreadPool.CreateThreadPool(Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonOperationsThreadsCount, ApartmentState.MTA);

            foreach (IDatabase database in repository.LocalDatabases.GetLogonDatabases())
            {
                AsyncTaskRunner runner = new AsyncTaskRunner(threadPool);
                runner.Start(SingleRetention, database);
                runners.Add(runner);
            }

            // All runners are started before any wait, and each wait has its own catch, so a
            // failure in one database is traced as a warning and the remaining runners are still
            // awaited.
            foreach (AsyncTaskRunner runner in runners)
            {
                try
                {
                    runner.Wait();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning("Error during log session retention process: {0}", ex);
                }
            }
        }


        private void SingleRetention(IDatabase database)
        {
            System.Diagnostics.Trace.TraceInformation("Performing logon-events retention: {0}.", database.Name);

            using (LogonSessionManager manager = new LogonSessionManager(database, sessionOptions))
            {
                TraceHelper.TraceVerbose("Entering write lock.");
                // The write lock covers the entire purge and is released in finally even if
                // retention throws; the manager is disposed only after the lock is released.
                manager.SynchronizationContext.EnterWriteLock();
                try
                {
                    manager.PerformDatabaseRetention(
                        GetRetentionConditions(),
                        Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonRetentionMethod);
                }
                finally
                {
                    manager.SynchronizationContext.ExitWriteLock();
                }
            }
            System.Diagnostics.Trace.TraceInformation("Retention complete..");
        }


        private static IEnumerable<LogonSessionManagement.Retention.RetentionCondition> GetRetentionConditions()
        {
            // The clock is read once so both cutoffs share one reference time; for example, with a
            // closed-session period of 30 and an open-session period of 90, closed sessions are
            // matched against now minus 30 days and unclosed ones against now minus 90 days.
            var utcNow = DateTime.UtcNow;

            return new[]
                {
                    new LogonSessionManagement.Retention.RetentionCondition(
                        utcNow.AddDays(-1 * Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonSessionRetentionPeriod),
                        LogonSessionManagement.Interfaces.LogonSession.SessionType.Closed),
                    new LogonSessionManagement.Retention.RetentionCondition(
                        utcNow.AddDays(-1 * Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonEventsOpenSessionsRetentionPeriod),
                        LogonSessionManagement.Interfaces.LogonSession.SessionType.NotClosed)
                };
        }
    }
}
