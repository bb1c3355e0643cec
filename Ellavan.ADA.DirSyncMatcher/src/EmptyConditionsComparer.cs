/*
 * Reports a match only when the conditions table holds no entries.
 */
using System.Collections;

using Ellavan.ADA.DirSyncMatcher.ChangesServices;

sealed class EmptyConditionsComparer : IChangeAccountsComparer
{
	public bool CompareConditions(Hashtable Conditions)
	{
		return Conditions.Count == 0;
	}
}
