using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Data;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.IOLogonIntegration;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
	/// <summary>
	/// Finds the client IP addresses from which a user account connected in an Active Directory domain.
	/// </summary>
	public class SecurityLogWorkstationQueryPolicy : IWorkstationQueryPolicy
	{
		private Repository.Repository _repository;
		private LogonSessionOptions _options;

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityLogWorkstationQueryPolicy"/> class
		/// with the specified repository.
		/// </summary>
		/// <param name="repository">Repository instance</param>
		public SecurityLogWorkstationQueryPolicy(Repository.Repository repository)
		{
			_repository = repository;
			LogonSettings settings;
			// Settings load from the repository settings directory each time a policy is
			// constructed.
			var storage = new LogonSettingsStore(repository.Common.SettingsDirectory);
			storage.LoadSettings(out settings);
			_options = new LogonSessionOptions();
			_options.SynchronizationContext = (settings.UseReadBlockingSync)
				? SynchronizationContextType.RWLock
				: SynchronizationContextType.Mutex;
		}

		/// <summary>
		/// Finds user's recent logon sessions, i.e the client IP addresses and hostnames 
		/// of computers from which the user account has connected.
		/// </summary>
		/// <param name="subjects">A collection of subjects.</param>
		public void QueryWorkstations(IEnumerable<Subject> subjects)
		{
			IEnumerable<NetworkInfo> workstations;
			var dic = LogonSessionStorageHelper.GroupByOriginatingServer(subjects, new NonSystemSubjectFilter());
			TraceHelper.TraceVerbose("Total servers = " + dic?.Keys?.Count);

			foreach (var entry in dic)
			{
				// Each originating domain controller has its own logon database; servers without
				// one are skipped.
				var db = _repository.LocalDatabases.GetLogonDatabase(entry.Key);
				if (!db.Exist)
				{
					continue;
				}
				using (LogonSessionManager manager = new LogonSessionManager(db, _options))
				{
					TraceHelper.TraceVerbose("Acquiring reader lock ...");
					// The read lock is held for all subjects of this server and released in
					// finally even if a query throws.
					manager.SynchronizationContext.EnterReadLock();
					try
					{
						var queryPolicy = new LogonSessionQueryPolicy(manager);

						// initialize LRU cache for cross-domain travel cases
						var cachedLogons = new LruCache<long, IEnumerable<NetworkInfo>>(Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonCachedItemsCount);
						foreach (var subject in entry.Value)
						{
							workstations = null;
							// try to query from the cache if exists LID
							if (subject.LogonId > 0)
							{
								// A null result means a cache miss; a cached empty collection is
								// still a hit and is not requeried.
								workstations = cachedLogons.Get(subject.LogonId);
							}
							// otherwise call a query policy
							if (workstations == null)
							{
								workstations = CreateWorkstationInfo(subject, queryPolicy);

								TraceHelper.TraceVerbose("QueryWorkstations:: CreateWorkstationInfo:");
								if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
								{
									foreach (var workstation in workstations)
									{
										TraceHelper.TraceVerbose(workstation.ToString());
									}
								}

								if (subject.LogonId > 0)
								{
									// Empty results are cached too, so repeated subjects with a
									// failed lookup are not retried.
									cachedLogons.Add(subject.LogonId, workstations);
								}
							}
							else
							{
								TraceHelper.TraceVerbose("QueryWorkstations:: CreateWorkstationInfo from cache:");
								if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
								{
									foreach (var workstation in workstations)
									{
										TraceHelper.TraceVerbose(workstation.ToString());
									}
								}
							}
							// Appends rather than replaces, so NetworkInfo accumulates across
							// callers for the same subject.
							subject.NetworkInfo.AddRange(workstations);
							TraceHelper.TraceVerbose("Network info retrieved " + subject.NetworkInfo.Count.ToString());
						}
					}
					finally
					{
						manager.SynchronizationContext.ExitReadLock();
					}
				}
			}
		}

		/// <summary>
		/// Creates network information instance for the specified subject.
		/// </summary>
		/// <param name="subject">The subject.</param>
		/// <param name="queryPolicy">Query policy.</param>
		/// <returns>Network information instance.</returns>
		public static IEnumerable<NetworkInfo> CreateWorkstationInfo(Subject subject, LogonSessionQueryPolicy queryPolicy)
		{
			var collection = new List<NetworkInfo>();
			try
			{
				var account = new Account(subject.Initiator);
				if (account.Format == AccountFormat.NT)
				{
					TraceHelper.TraceVerbose("QueryWorkstations:: CreateWorkstationInfo");
					DomainParameters parameters = null;
					// Lookup failure leaves parameters null, and the DNS domain query is then
					// skipped.
					Singleton<DomainConfiguration>.Instance.TryGetDomainParameters(account.Domain, out parameters);
					var workstationData = queryPolicy.QuerySessions(account.UserName, account.Domain, parameters?.DNSDomainName, subject.ModificationTime, subject.OriginatingServer, subject.LogonId);
					collection.AddRange(workstationData.RecentLogons);

					TraceHelper.TraceVerbose("QueryWorkstations:: collection.Count = " + workstationData.RecentLogons?.Count);
					// Last-day logons are used only when no recent logons were found.
					if (collection.Count == 0)
					{
						collection.AddRange(workstationData.LastLogons);

						TraceHelper.TraceVerbose("QueryWorkstations:: lastLogons.Count = " + workstationData.LastLogons?.Count);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors yield an empty collection instead of propagating, so one bad subject does
				// not stop the others.
				Trace.TraceWarning("Logon session search error: {0}", ex);
			}
			return collection;
		}
	}
}
