/*
 * Builds one account comparer that tries the CSV-driven exchange account comparer first and then
 * an empty-conditions comparer, accepting a change as soon as either accepts it.
 */
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;

internal sealed class AccountComparerBuilder
{
	public static IChangeAccountsComparer CreateComparer(string csvFile)
	{
		List<IChangeAccountsComparer> comparerList = new List<IChangeAccountsComparer>();

		comparerList.Add(ComputerAccountComparerFactory.CreateExchangeAccountComparer(csvFile));
		comparerList.Add(new EmptyConditionsComparer());

		return new CompositeAccountsComparer(comparerList);
	}
}
