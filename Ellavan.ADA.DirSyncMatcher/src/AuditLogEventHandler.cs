/*
 * Feeds audit-log entries one at a time into a shared list of directory changes. The constructor
 * sets up a who-updater, a cmdlet processor for the domain and a fast-collect filter around the
 * caller's list. ProcessEvent drops entries the filter rejects and lets the updater attribute the
 * rest to existing changes. It then converts whatever the updater reports as unmatched into new
 * change elements appended to that list.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using Ellavan.Common.Services;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class AuditLogEventHandler : IAuditLoggingEntryHandler
{
	/// <summary>
	/// Caller-owned list: the same reference goes to the who-updater and also receives new elements
	/// from ProcessEvent.
	/// </summary>
	private List<ADChangeElem> _changes;

	private AALWhoUpdater _aalWhoUpdater;

	private ADCmdletProcessorFactory _cmdletProcessorFactory;

	private ICmdletProcessor _cmdletProcessor;

	private ICmdletFilter _filter;

	public AuditLogEventHandler(string domainName, List<ADChangeElem> changes)
	{
		_changes = changes;
		TraceHelper.TraceVerbose(StringResources.GetString(-1000456580), changes.Count);
		_aalWhoUpdater = new AALWhoUpdater(changes, domainName, new AALToADPropertiesProcessor(domainName));
		_cmdletProcessorFactory = new ADCmdletProcessorFactory();
		_cmdletProcessor = _cmdletProcessorFactory.GetCmdletProcessor(domainName);
		_filter = new FastCollectFilter(domainName);
	}

	public void ProcessEvent(AALResult._Event entry)
	{
		TraceHelper.TraceVerbose(StringResources.GetString(-1000456666), entry.Cmdlet, entry.ObjectModified, entry.RunDateUTC);
		if (!_filter.Predicate(entry))
		{
			TraceHelper.TraceVerbose(StringResources.GetString(-1000456685));
			return;
		}
		_aalWhoUpdater.UpdateWhoByAAL(entry);
		if (_aalWhoUpdater.UnmatchedAalEvents.Count > 0)
		{
			Trace.TraceInformation(StringResources.GetString(-1000456497));
			foreach (AALResult._Event unmatchedAalEvent in _aalWhoUpdater.UnmatchedAalEvents)
			{
				Trace.TraceInformation(StringResources.GetString(-1000456531), unmatchedAalEvent.Cmdlet, unmatchedAalEvent.ObjectModified);
				// A null result means the cmdlet yields no change, so nothing is added for that
				// event.
				ADChangeElem aDChangeElem = _cmdletProcessor.CmdletToADChangeElem(unmatchedAalEvent);
				if (aDChangeElem != null)
				{
					_changes.Add(aDChangeElem);
				}
			}
		}
	}
}
