using System.Collections.Generic;
using System.Collections;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;

/// <summary>
/// Composite IChangeAccountsComparer.
/// </summary>
internal sealed class CompositeAccountsComparer : IChangeAccountsComparer
{
	/// <summary>
	/// List of IChangeAccountsComparer.
	/// </summary>
	private readonly List<IChangeAccountsComparer> _list;

	/// <summary>
	/// ctor.
	/// </summary>
	/// <param name="comparerList">List of comparers.</param>
	public CompositeAccountsComparer(IEnumerable<IChangeAccountsComparer>  comparerList)
	{
		// The sequence is copied at construction, so later changes to the caller's collection are
		// not seen.
		this._list = new List<IChangeAccountsComparer>();

		this._list.AddRange(comparerList);
	}

	#region IChangeAccountsComparer Members

	/// <summary>
	/// Compares passed Hashtable of account names, validates account change.
	/// </summary>
	/// <param name="csvList">Hashtable of csv strings: "class", "name", "sid".</param>
	/// <returns>true if account change is valid, false otherwise.</returns>
	public bool CompareConditions(Hashtable csvList)
	{
		// Comparers run in list order and stop at the first true, so a later comparer is not asked
		// once an earlier one accepts.
		foreach (IChangeAccountsComparer comparer in this._list)
		{
			if (comparer.CompareConditions(csvList))
				return true;
		}
		// An empty comparer list always rejects.
		return false;
	}
	#endregion
}
