using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Data;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.AuditDataModel;
using ExtensionMethods;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
	/// <summary>
	/// Defines queries to retrieve logon user sessions.
	/// </summary>
	public class LogonSessionQueryPolicy
	{
		private LogonSessionManager _logonManager;

		/// <summary>
		/// Creates new instance of LogonSessionQueryPolicy.
		/// </summary>
		/// <param name="sessionManager">LogonSessionManager instance</param>
		public LogonSessionQueryPolicy(LogonSessionManager sessionManager)
		{
			_logonManager = sessionManager;
		}

		/// <summary>
		/// Retrieves all logon sessions for specified user before specified time.
		/// </summary>
		/// <returns>Returns data structure with collection of logon sessions.</returns>
		public WorkstationData QuerySessions(string userName, string domainNetbios, string domainDns, DateTime when, string where = null, long logonId = 0)
		{
			var result = new WorkstationData();
			var logons = new List<NetworkInfo>();
			if (_logonManager != null)
			{
				// A nonzero logon id is matched exactly with no domain filter; if that finds
				// nothing, the search falls back to user and domain lookups.
				if (logonId != 0)
				{
					logons.AddRange(_logonManager.GetSessions(userName, null, when, where, logonId));
				}
				
				// In case if the logon session is too old and older than data retention period.
				if (logons.Count == 0)
				{
					// In case if the logon session is too old and older than data retention period.
					logonId = 0;
					logons.AddRange(_logonManager.GetSessions(userName, domainNetbios, when, where, logonId));

					// find logons from DNS domain names
					if (!String.IsNullOrEmpty(domainDns) && !StringExtensions.EqualsCaseInsensitive(domainNetbios, domainDns))
					{
						logons.AddRange(_logonManager.GetSessions(userName, domainDns, when, where, logonId));
					}
				}

				if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
				{
					foreach (var item in logons)
					{
						TraceHelper.TraceVerbose("logon id query result: {0}", item.ToString());
					}
				}
				
				// get the latest logon session if LID is not present
				if ((logonId == 0) && (logons.Count > 0))
				{
					var rLogons = new List<NetworkInfo>();
					// Sessions count as recent when logon time plus the interval in days reaches
					// the change time, e.g. a 7-day interval keeps a logon from day 1 for a change
					// on day 8 but not day 9.
					rLogons.AddRange(GetRecentLogons(logons, Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonSessionsSearchInterval, when));
					if (rLogons.Count == 0)
					{
						// if session search interval expired - get a session on a specific day
						var lastLogons = GetLastLogons(logons, Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonSessionsSearchInterval, when);
						// GetLastLogons never returns null, so this branch always runs, even when
						// its result is empty.
						if (lastLogons != null)
						{
							if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
							{
								foreach (var lastLogon in lastLogons)
								{
									TraceHelper.TraceVerbose("get the last logon: {0}", lastLogon.ToString());
								}
							}
							// RecentLogons and LastLogons are exclusive: when last-day sessions
							// are used, RecentLogons stays empty.
							logons.Clear();
							result.LastLogons.AddRange(lastLogons);
						}
					}
					else
					{
						logons.Clear();
						logons.AddRange(rLogons);
					}
				}
				result.RecentLogons.AddRange(logons);
			}
			TraceHelper.TraceVerbose("NetworkInfo results = {0}", result.RecentLogons.Count);
			TraceHelper.TraceVerbose("Ld. NetworkInfo results = {0}", result.LastLogons.Count);
			return result;
		}

		/// <summary>
		/// Get recent logons base on search interval option and allowed difference range
		/// </summary>
		/// <param name="logons">List of logons that allowed to be filtered</param>
		/// <param name="searchInterval">Logon session search interval</param>
		/// <param name="when">Anchor logon session begining time</param>
		/// <returns>Returns IEnumerable of NetworkInfo</returns>
		private static IEnumerable<NetworkInfo> GetRecentLogons(IEnumerable<NetworkInfo> logons, int searchInterval, DateTime when)
		{
			// Both sides are converted to UTC so local and UTC DateTime kinds compare
			// consistently.
			return logons.Where(session => 
			{
				// recent logon interval filter
				var sessionLogon = session.Logon;
				sessionLogon = sessionLogon.AddDays(searchInterval);
				return sessionLogon.ToUniversalTime() >= when.ToUniversalTime();
			});
		}

		/// <summary>
		/// Get last logon activity base on search interval and keep only the logons of the latest logon day
		/// </summary>
		/// <param name="logons">List of logons that allowed to be filtered</param>
		/// <param name="searchInterval">Logon session search interval</param>
		/// <param name="when">Anchor logon session begining time</param>
		/// <returns>Returns IEnumerable of NetworkInfo</returns>
		private static IEnumerable<NetworkInfo> GetLastLogons(IEnumerable<NetworkInfo> logons, int searchInterval, DateTime when)
		{
			var sourceItems = new List<NetworkInfo>();
			sourceItems.AddRange(logons.Where(session =>
				{
					// last logon interval filter
					var sessionLogon = session.Logon;
					// Opposite boundary to GetRecentLogons; a session exactly at logon plus
					// interval equal to the change time passes both filters.
					sessionLogon = sessionLogon.AddDays(searchInterval);
					return sessionLogon.ToUniversalTime() <= when.ToUniversalTime();
				}));
			// Lazily evaluated and Max is recomputed per item, so this is quadratic in the count;
			// Max is only reached when sourceItems is non-empty, so it cannot throw here.
			return sourceItems
				.Where(session =>
				{
					// filter by the latest logon day
					var logonDay = session.Logon;
					var lastDay = sourceItems.Max(item => item.Logon);
					// Compares calendar dates, so every session on the latest day is kept, e.g.
					// logons at 09:00 and 17:30 on the same day both remain.
					return logonDay.Date == lastDay.Date;
				});
		}
	}
}
