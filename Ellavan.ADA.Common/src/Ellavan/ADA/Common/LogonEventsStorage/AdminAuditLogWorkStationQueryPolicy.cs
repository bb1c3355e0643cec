/*
 * Attaches logon workstation data to user subjects. The constructor reads the logon settings once
 * to choose a read/write lock or a mutex for session access. QueryWorkstations filters the
 * subjects to users and queries every local logon database under a read lock for each subject's
 * sessions. It collects recent and last logons per subject across the databases, then writes the
 * chosen ones into each subject's NetworkInfo. Recent logons take precedence, and last logons are
 * kept only from the latest day.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.IO.Settings.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
    public class AdminAuditLogWorkstationQueryPolicy : IWorkstationQueryPolicy
    {
        private readonly Repository.Repository _repository;
        private readonly LogonSessionOptions _logonSessionOptions;

        public AdminAuditLogWorkstationQueryPolicy(Repository.Repository repository)
        {
            _repository = repository;
            var ls = new LogonSettingsStore(repository.Common.SettingsDirectory);
            LogonSettings logonSettings;
            // LoadSettings fills logonSettings through an out argument; its UseReadBlockingSync
            // flag picks the lock type for every session manager opened later.
            ls.LoadSettings(out logonSettings);

            _logonSessionOptions = new LogonSessionOptions
                                    {
                                        SynchronizationContext = logonSettings.UseReadBlockingSync ? SynchronizationContextType.RWLock : SynchronizationContextType.Mutex
                                    };
        }

        public void QueryWorkstations(IEnumerable<Subject> subjects)
        {
            var lookFor = LogonSessionStorageHelper.FilterSubjects(subjects, new UserSubjectFilter());

            TraceHelper.TraceVerbose("filtered subjects");
            if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
            {
                foreach (var x in lookFor)
                {
                    TraceHelper.TraceVerbose(x.ToString());
                }
            }

            // There is one accumulator per subject, so the same WorkstationData gathers results
            // from every database in turn.
            var logonCache = new List<KeyValuePair<Subject, WorkstationData>>();
            
            foreach (var subject in lookFor)
            {
                logonCache.Add(new KeyValuePair<Subject, WorkstationData>(subject, new WorkstationData()));
            }

            foreach (var logonDatabase in _repository.LocalDatabases.GetLogonDatabases())
            {
                // Each database gets its own session manager, which is disposed after its subjects
                // are queried.
                using (var sessionManager = new LogonSessionManager(logonDatabase, _logonSessionOptions))
                {
                    TraceHelper.TraceVerbose("trying to process subjects....");

                    // The read lock is taken before any query and released in finally, so an
                    // exception from a query still frees it.
                    sessionManager.SynchronizationContext.EnterReadLock();
                    try
                    {
                        TraceHelper.TraceVerbose("db {0}", logonDatabase.Name);
                        var queryPolicy = new LogonSessionQueryPolicy(sessionManager);

                        foreach (var kvp in logonCache)
                        {
                            TraceHelper.TraceVerbose("query recent logons for: {0}", kvp.Key.ToString());
                            var workstationData = QueryWorkstations(kvp.Key, queryPolicy);
                            if (workstationData != null)
                            {
                                if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                                {
                                    if (workstationData.RecentLogons.Count > 0)
                                    {
                                        TraceHelper.TraceVerbose("RECENT LOGONS:");
                                        foreach (var recentLogon in workstationData.RecentLogons)
                                        {
                                            TraceHelper.TraceVerbose(recentLogon.ToString());
                                        }
                                    }
                                    else if (workstationData.LastLogons.Count > 0)
                                    {
                                        TraceHelper.TraceVerbose("LAST LOGONS:");
                                        foreach (var lastLogon in workstationData.LastLogons)
                                        {
                                            TraceHelper.TraceVerbose(lastLogon.ToString());
                                        }
                                    }
                                }
                                // Example: database A yields only last logons and database B
                                // recent ones. A's last logons are accumulated, then B's recent
                                // ones are added, and the merge uses only the recent ones. Once
                                // recent logons exist, last logons from later databases are no
                                // longer added.
                                if (workstationData.RecentLogons.Count > 0 || kvp.Value.RecentLogons.Count > 0)
                                {
                                    kvp.Value.RecentLogons.AddRange(workstationData.RecentLogons);
                                }
                                else
                                {
                                    kvp.Value.LastLogons.AddRange(workstationData.LastLogons);
                                }
                            }
                        }
                    }
                    finally
                    {
                        sessionManager.SynchronizationContext.ExitReadLock();
                    }
                }
            }

            MergeLogonsCache(logonCache);
        }

        private static void MergeLogonsCache(IEnumerable<KeyValuePair<Subject, WorkstationData>> logonCache)
        {
            foreach (var kvp in logonCache)
            {
                TraceHelper.TraceVerbose("for {0} selecting appropriate network info ...", kvp.Key.ToString());
                if (kvp.Value.RecentLogons.Count > 0)
                {
                    TraceHelper.TraceVerbose("{0} recent logons, adding to result", kvp.Value.RecentLogons.Count);
                    kvp.Key.NetworkInfo.AddRange(kvp.Value.RecentLogons);
                }
                else if (kvp.Value.LastLogons.Count > 0)
                {
                    // Only last logons on the same calendar day as the latest one are kept; with
                    // two logons on the latest day and one on an earlier day, the two are added.
                    var lastLogonDate = kvp.Value.LastLogons.Max(t => t.Logon);
                    TraceHelper.TraceVerbose("no recent logons, storing last logons on date = {0}", lastLogonDate);

                    kvp.Key.NetworkInfo.AddRange(kvp.Value.LastLogons.Where(t => t.Logon.Date == lastLogonDate.Date));
                }
            }
        }

        private static WorkstationData QueryWorkstations(Subject subject, LogonSessionQueryPolicy queryProvider)
        {
            WorkstationData result = null;
            var account = new Account(subject.Initiator);
            // Only down-level logon names yield the domain and user name to query; other formats
            // return null.
            if (account.Format == AccountFormat.Down_Level_Logon_Name)
            {
                DomainParameters param;
                Singleton<DomainConfiguration>.Instance.TryGetDomainParameters(account.Domain, out param);
                // If the domain parameters are not found, param may be null, and the
                // null-conditional then passes a null DNS name instead of throwing.
                result = queryProvider.QuerySessions(account.UserName, account.Domain, param?.DNSDomainName, subject.ModificationTime, null, 0L);
            }
            return result;
        }
    }
}
