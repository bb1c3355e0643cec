/*
 * Compares monitoring plan items with object path strings, always ignoring case. Equals needs the
 * whole value to match. Contains needs the object to start with the item both as text and segment
 * by segment. MatchesPath needs both paths to be on the same share, with either string being a
 * prefix of the other.
 */
using System;
using System.Linq;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DDC.FileServersCore;

internal sealed class MonitoringPlanItemComparer : IMonitoringPlanItemEqualityComparer
{
	/// <summary>
	/// One splitter instance serves every call, and its Share property is overwritten by each
	/// SplitFolder call.
	/// </summary>
	private readonly FileServersObjectPathSplitter _pathSplitter = new FileServersObjectPathSplitter();

	public MonitoringPlanItemComparer()
	{
	}

	public bool Equals(MonitoringPlanItem x, string obj)
	{
		return x.Value.Equals(obj, StringComparison.OrdinalIgnoreCase);
	}

	public bool Contains(MonitoringPlanItem x, string obj)
	{
		if (!obj.StartsWith(x.Value, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}

		var splittedScopeItem = SlashSymbolParser.Split(x.Value);
		var splittedObject = SlashSymbolParser.Split(obj);

		// The segment check rejects text prefixes that end partway through a segment. For example,
		// item \\srv\share\data and object \\srv\share\database pass the StartsWith test, but
		// their last segments, data and database, differ, so the result is false.
		return splittedScopeItem.SequenceEqual(
			splittedObject.Take(splittedScopeItem.Length),
			StringComparer.OrdinalIgnoreCase);
	}

	public bool MatchesPath(MonitoringPlanItem x, string obj)
	{
		if (!FolderOnShareEquals(x.Value, obj))
		{
			return false;
		}
		// The prefix test works in both directions, so item \\srv\share\a matches object
		// \\srv\share\a\b and also the reverse.
		return ItemStartsWithAnother(x.Value, obj);
	}

	private bool FolderOnShareEquals(string firstItem, string secondItem)
	{
		string shareOnItem;
		_pathSplitter.SplitFolder(firstItem);
		// The first item's share is copied to a local before the second split overwrites Share.
		shareOnItem = _pathSplitter.Share;
		_pathSplitter.SplitFolder(secondItem);
		return _pathSplitter.Share.Equals(shareOnItem, StringComparison.OrdinalIgnoreCase);
	}

	private bool ItemStartsWithAnother(string firstItem, string secondItem)
	{
		if (firstItem.StartsWith(secondItem, StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		if (secondItem.StartsWith(firstItem, StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		return false;
	}
}
