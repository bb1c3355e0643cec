/*
 * Removes in place every change for which the filter returns true; null or empty lists are left
 * unchanged.
 */
using System.Collections.Generic;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;

internal sealed class FilteredChangesProcessor : IChangesProcessor
{
	public FilteredChangesProcessor(IFilter<ADChangeElem> filter)
	{
		_filter = filter;
	}

	public void ProcessChanges(IList<IChange> changes)
	{
		if (changes == null || changes.Count == 0)
		{
			return;
		}

		// Walking backwards keeps RemoveAt from shifting items that have not been visited yet.
		for (int index = changes.Count - 1; index >= 0; index--)
		{
			var change = (ADChangeElem)(object)changes[index];
			if (_filter.Filter(change))
			{
				changes.RemoveAt(index);
			}
		}
	}

	private readonly IFilter<ADChangeElem> _filter;
}
