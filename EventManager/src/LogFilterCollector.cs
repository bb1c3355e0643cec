/*
 * Turns a set of collection rules into a native Filters object for one server. GetNativeFilters
 * walks each rule's filter list and edits it in place. Enabled filters on the cr(1799758463) log
 * are cloned once per log name the server reports, and the originals are then removed. Other names
 * are resolved against the server's log list and registered with the LogsInfoManager. A COM
 * failure while querying the server adds a CollectReportEx to m_ar and makes GetNativeFilters
 * return null; other failures are only traced. On success the rules pass through a per-thread XML
 * file into a FiltersClass via FilterConverter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using EventCollectorLib;
using ELMLib;
using ELMLib.Impersonation;
using EventManager;

internal sealed class LogFilterCollector
{
	private readonly ICollection<Rule> m_listRules;
	private readonly string m_strCurrentServer;
	private readonly int m_iThreadIndex;
	private readonly bool m_bIsDomain;
	private readonly string m_strDomainHostNamePrefix;
	private readonly LogsInfoManager m_logsInfoManager;
	/// <summary>
	/// Error reports are appended here only inside lock (m_ar), so any other code adding to this
	/// collection should lock the same object.
	/// </summary>
	private readonly ICollection<CollectReportEx> m_ar;
	private readonly IImpersonationToken m_impersonationToken;

	public LogFilterCollector(ICollection<Rule> listRules, string currentServer,
		int threadIndex, bool isDomain, string domainHostNamePrefix, LogsInfoManager logsInfoManager,
		ICollection<CollectReportEx> ar, IImpersonationToken impersonationToken)
	{
		m_listRules = listRules;
		m_strCurrentServer = currentServer;
		m_iThreadIndex = threadIndex;
		m_bIsDomain = isDomain;
		m_strDomainHostNamePrefix = domainHostNamePrefix;
		m_logsInfoManager = logsInfoManager;
		m_ar = ar;
		m_impersonationToken = impersonationToken;
	}

	public Filters GetNativeFilters()
	{
		bool anyErrors = false;
		foreach (Rule rule in m_listRules)
		{
			// The helpers change this list object itself, since ref only lets them replace the
			// local variable. The expanded filters reach CreateFiltersFromRules through
			// m_listRules when IncludingFilters hands out the rule's own list.
			List<Filter> filters = rule.IncludingFilters;
			anyErrors = ApplySecurityLog(ref filters);
			// A failure here stops the loop before other logs are resolved for this rule.
			if (anyErrors)
				break;
			anyErrors = ApplyOtherLogs(ref filters);
			// Removal runs after ApplyOtherLogs and even when it failed. As a result,
			// UsesDefaultLogsOnly still saw the cr(1799758463) originals next to their clones.
			RemoveSecurityFilters(ref filters);
			if (anyErrors)
				break;
		}
		// A true flag from any rule discards all work and yields null; an empty rule list goes
		// straight to conversion.
		return (!anyErrors) ? CreateFiltersFromRules() : null;
	}

	private void RemoveSecurityFilters(ref List<Filter> filters)
	{
		// Enumerates a copy because removing items from the list being enumerated would throw
		// InvalidOperationException; disabled filters with that log name are kept.
		List<Filter> filters2 = new List<Filter>(filters);
		foreach (Filter filter in filters2)
		{
			bool isSecurity = filter.Enabled && filter.EventLog == StringTable.cr(1799758463);
			if (isSecurity)
			{
				filters.Remove(filter);
			}
		}
	}

	private bool ApplySecurityLog(ref List<Filter> filters)
	{
		bool result = false;
		try
		{
			// Enumerating a copy lets clones be added to filters without breaking the foreach, and
			// keeps the new clones from being expanded again in this pass.
			List<Filter> list = new List<Filter>(filters);
			foreach (Filter filter in list)
			{
				bool isSecurity = filter.Enabled && filter.EventLog == StringTable.cr(1799758463);
				if (!isSecurity)
				{
					continue;
				}

				Tracer.TraceInfo(0u, "Determining list of all available SECURITY logs on computer " + m_strCurrentServer + " with active audit " + m_bIsDomain.ToString());
				List<KeyValuePair<string, string>> allSecLogs = new List<KeyValuePair<string, string>>();
				using (new ImpersonationContext(m_impersonationToken))
				{
					// GetLogNames runs once per matching enabled filter, each time under the
					// impersonation token. Example: one such filter and logs A and B reported
					// gives clones for A and B beside the original.
					allSecLogs = EventCollectorEx.GetLogNames(m_strCurrentServer, m_bIsDomain, false);
				}
				foreach (KeyValuePair<string, string> log in allSecLogs)
				{
					Filter filter2 = (Filter)filter.Clone();
					filter2.EventLog = log.Key;
					filters.Add(filter2);
				}
			}
		}
		catch (System.Runtime.InteropServices.COMException ex)
		{
			// Only a COMException produces a report (error code -1) and a true result that makes
			// GetNativeFilters return null.
			Tracer.TraceError(0u, "Failed to get event log filter rights on computer " + m_strCurrentServer + ". " + ex.Message);

			CollectReportEx report = new CollectReportEx
			{
				m_strServer = m_strCurrentServer,
				m_iErrorCode = -1,
				m_strErrorText = ex.Message,
				m_strEventLog = StringTable.cr(1799758558),
				m_bLastEventFound = false,
				m_tm = DateTime.Now
			};
			lock (m_ar)
			{
				m_ar.Add(report);
			}
			result = true;
		}
		catch (Exception ex2)
		{
			// Any other exception is only traced and returns false, so processing continues with
			// whatever clones were already added.
			Tracer.TraceError(0u, "Failed to get event log filter rights on computer " + m_strCurrentServer + ". " + ex2.Message);
		}
		return result;
	}

	private bool UsesDefaultLogsOnly(IEnumerable<Filter> filters)
	{
		List<string> logNames = Rule.DefaultLogNames.ToList();
		// True when every enabled filter names one of Rule.DefaultLogNames, ignoring case. A list
		// with no enabled filters also gives true, because All over an empty sequence is true.
		return filters
			.Where(filter => filter.Enabled)
			.All(filter => logNames.Any(logName => logName.Equals(filter.EventLog, StringComparison.InvariantCultureIgnoreCase)));
	}

	private bool ApplyOtherLogs(ref List<Filter> filters)
	{
		bool result;
		try
		{
			bool defaultLogsOnly = UsesDefaultLogsOnly(filters);
			if (!defaultLogsOnly)
			{
				Tracer.TraceInfo(0u, "No SECURITY log found for investigation on computer " + m_strCurrentServer);

				bool filterEnabled = false;
				List<KeyValuePair<string, string>> allEventLogs = new List<KeyValuePair<string, string>>();
				using (new ImpersonationContext(m_impersonationToken))
				{
					allEventLogs = EventCollectorEx.GetLogNames(m_strCurrentServer, m_bIsDomain, true);
				}
				foreach (Filter item in filters)
				{
					filterEnabled = item.Enabled;
					if (filterEnabled)
					{
						foreach (KeyValuePair<string, string> kvp in allEventLogs)
						{
							// A filter may name a log by either its Key or its Value, compared in
							// lower case. After a match EventLog becomes the Key, so later pairs
							// are compared against that Key. A filter matching no pair keeps its
							// name and is not registered.
							bool logMatches = item.EventLog.ToLower() == kvp.Value.ToLower() || item.EventLog.ToLower() == kvp.Key.ToLower();
							if (logMatches)
							{
								item.EventLog = kvp.Key;
								using (new ImpersonationContext(m_impersonationToken))
								{
									// The manager is locked for each registration so other users
									// of the same LogsInfoManager object are serialized with this
									// call.
									lock (m_logsInfoManager)
									{
										m_logsInfoManager.GetInfo(m_strCurrentServer).AddLog(kvp.Key, kvp.Value);
									}
								}
							}
						}
					}
				}
			}
			else
			{
				Tracer.TraceInfo(1u, "Adding computer entry(another part of code - >>>>>>> to load extended logs...");
				foreach (Filter filter in filters)
				{
					if (filter.Enabled)
					{
						using (new ImpersonationContext(m_impersonationToken))
						{
							lock (m_logsInfoManager)
							{
								// Without a server query, the filter's own name serves as both key
								// and display value.
								m_logsInfoManager.GetInfo(m_strCurrentServer).AddLog(filter.EventLog, filter.EventLog);
							}
						}
					}
				}
			}
			result = false;
		}
		catch (System.Runtime.InteropServices.COMException ex)
		{
			Tracer.TraceError(0u, "Failed to apply filters to host " + m_strCurrentServer + ". " + ex.Message);

			CollectReportEx report = new CollectReportEx
			{
				m_strServer = m_strCurrentServer,
				m_iErrorCode = -1,
				m_strErrorText = ex.Message,
				m_strEventLog = StringTable.cr(1799758558),
				m_bLastEventFound = false,
				m_tm = DateTime.Now
			};
			lock (m_ar)
			{
				m_ar.Add(report);
			}
			result = true;
		}
		catch (Exception ex2)
		{
			Tracer.TraceError(0u, "Failed to apply filters to host " + m_strCurrentServer + ". " + ex2.Message);

			result = false;
		}
		return result;
	}

	private Filters CreateFiltersFromRules()
	{
		// If this user-scope variable is unset, text is null and Path.Combine throws
		// ArgumentNullException, which nothing here catches.
		string text = Environment.GetEnvironmentVariable(StringTable.cr(1799761811), EnvironmentVariableTarget.User);
		// The file name embeds m_strDomainHostNamePrefix and m_iThreadIndex, so prefix "D" with
		// index 3 gives a name containing "D3". Collectors with different prefix/index pairs
		// therefore write different files.
		text = System.IO.Path.Combine(text, StringTable.cr(1799761816) + m_strDomainHostNamePrefix + m_iThreadIndex.ToString() + StringTable.cr(1799761846));
		EllaVanLib.XmlUtility.WriteToFile(ResourceStrings.GetText96(), text);
		Filters filters = new FiltersClass();
		// Init reads the file just written, so the write must come first.
		filters.Init(text);
		FilterConverter filterConverter = new FilterConverter(ProductInfo.GetProductInfo().IsFullVersion, m_strCurrentServer, m_strDomainHostNamePrefix);
		using (new ImpersonationContext(m_impersonationToken))
		{
			// Conversion fills filters from m_listRules, including the in-place edits
			// GetNativeFilters made, under the impersonation token.
			filterConverter.ConvertToNative(m_listRules, filters);
		}
		return filters;
	}
}
