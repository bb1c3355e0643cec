/*
 * Builds one composite filter over AD changes, with each rule wrapped in a CachedChangeFilter
 * bound to a lookup map. The GUID rule and every component rule use the GUID-keyed map and the
 * GUID selector. The path rule uses the path-keyed map and the path selector. Both object rules
 * share the match window, and the component rules use the component window.
 */
using System;
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Common.Services;

internal sealed class ChangeFilterFactory
{
	public ChangeFilterFactory(string currentDomainDn, TimeSpan matchWindow, TimeSpan componentWindow)
	{
		_currentDomainDn = currentDomainDn;
		_matchWindow = matchWindow;
		_componentWindow = componentWindow;
	}

	public IFilter<ADChangeElem> CreateFilter(IDataMap<Guid, ADChangeElem> changesByGuid, IDataMap<string, ADChangeElem> changesByPath)
	{
		var filters = new List<IFilter<ADChangeElem>>();

		IChangeFilter guidRule = new ObjectGuidChangeRule(_currentDomainDn, _matchWindow);
		filters.Add(new CachedChangeFilter<Guid>(guidRule, changesByGuid, AdSummaryMapedDumpWriterFactory.ObjectGuidSelector));

		IChangeFilter pathRule = new ObjectPathChangeRule(_currentDomainDn, _matchWindow);
		filters.Add(new CachedChangeFilter<string>(pathRule, changesByPath, AdSummaryMapedDumpWriterFactory.PathSelector));

		// Adds one filter per rule the component iterator yields, in the order it yields them.
		foreach (IChangeFilter componentRule in ComponentIterators.EnumerateItems(_componentWindow))
		{
			filters.Add(new CachedChangeFilter<Guid>(componentRule, changesByGuid, AdSummaryMapedDumpWriterFactory.ObjectGuidSelector));
		}

		return new AdChangesCompositeFilter(filters);
	}

	private readonly string _currentDomainDn;
	private readonly TimeSpan _matchWindow;
	private readonly TimeSpan _componentWindow;
}
