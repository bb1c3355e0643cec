/*
 * Separates the directory changes that the problematic-changes splitter flags into two groups. A
 * flagged change is added back to the caller's list when the Exchange account comparer accepts its
 * author and the change is older than the collection deadline by more than the clock skew. Every
 * other flagged change is yielded back to the caller. The comparer and the splitter are built once
 * per domain and reused on every call.
 */
using System;
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using Ellavan.ADA.DirSyncMatcher.Pockets;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;

internal sealed class AccountChangeReader
{
	public AccountChangeReader(string currentDomainDn, TimeSpan maxClockSkew)
	{
		_currentDomainDn = currentDomainDn;
		_maxClockSkew = maxClockSkew;
		_accountsComparer = ComputerAccountComparerFactory.CreateExchangeAccountComparer(_currentDomainDn);

		_problematicSplitter = new ProblematicChangesSplitter(_currentDomainDn);
	}

	/// <summary>
	/// This is an iterator, so nothing runs and adChanges is not touched until the caller
	/// enumerates the result.
	/// </summary>
	public IEnumerable<ADChangeElem> FilterChanges(IList<ADChangeElem> adChanges, DateTime maxChangeCollectedTime)
	{
		var deadlineFilter = new TimeWindowFilter(_maxClockSkew, maxChangeCollectedTime, traceEnabled: false);

		var problematicChanges = _problematicSplitter.GetProblematicChanges(adChanges, true);
		foreach (var change in problematicChanges)
		{
			if (_accountsComparer.CompareConditions(change.hWhoChanged) && deadlineFilter.Filter(change))
			{
				if (TraceHelper.TraceLevel >= RichTraceLevel.Debug)
				{
					TraceHelper.TraceVerbose("Use Change with Deadline Time: " +
						maxChangeCollectedTime.DateTimeToUtcUnderscoreString() +
						" Tail: " + string.Format("{0}\t{1}", change.when.Kind, change.when.DateTimeToUnderscoreString()) +
						string.Format(" timespan: {0} ", _maxClockSkew) +
						" change: " + change.ToLongString());
				}
				adChanges.Add(change);
			}
			else
			{
				yield return change;
			}
		}
	}

	private readonly string _currentDomainDn;
	private readonly TimeSpan _maxClockSkew;

	private readonly IChangeAccountsComparer _accountsComparer;
	private readonly ProblematicChangesSplitter _problematicSplitter;
}
