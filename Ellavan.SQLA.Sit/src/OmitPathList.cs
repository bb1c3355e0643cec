/*
 * Matches a securable object's path against wildcard patterns and records each matched id. IsIn
 * then answers by id alone, but it only knows ids already passed to IsExcluded.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class OmitPathList : PathFilter
{
	private readonly HashSet<string> excludedPatterns;

	/// <summary>
	/// Used as a concurrent set; the byte values carry nothing.
	/// </summary>
	private readonly ConcurrentDictionary<SecurableObjectId, byte> excludedIds = new ConcurrentDictionary<SecurableObjectId, byte>();

	public OmitPathList(List<string> patterns)
	{
		// Duplicate patterns collapse into one entry; a null list throws.
		excludedPatterns = new HashSet<string>(patterns);
	}

	public bool IsExcluded(SitSecurableObject securableObject)
	{
		// A null object or an empty path is never excluded and never recorded.
		if (securableObject == null || string.IsNullOrEmpty(securableObject.Path))
		{
			return false;
		}
		bool excluded = false;
		foreach (string item in excludedPatterns)
		{
			// The path is unescaped before matching, and the first matching pattern ends the
			// search.
			if (AD_Utils.IsInWildcards(AD_Utils.UnescapeString(securableObject.Path), item))
			{
				excluded = true;
				break;
			}
		}
		if (excluded)
		{
			// Remember the id so descendants can be skipped through IsIn; repeats are
			// ignored.
			excludedIds.TryAdd(securableObject.SecurableId, 0);
		}
		return excluded;
	}

	public bool IsIn(SecurableObjectId securableId)
	{
		return excludedIds.ContainsKey(securableId);
	}
}
