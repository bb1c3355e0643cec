/*
 * Caches one PrincipalEntry per principal SID, keyed by the raw SID bytes. Both methods take the
 * same lock, and GetOrAdd calls TryGet while already holding it, which works because C# locks are
 * re-entrant, so the lookup and the insert happen as one step.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.GroupMembers;

internal sealed class PrincipalSidCache : PrincipalSourceBase<PrincipalInfo>
{
	private readonly object _lock = new object();
	/// <summary>
	/// SidByteComparer decides key equality; without it a byte[] key would match only the same
	/// array instance.
	/// </summary>
	private readonly Dictionary<byte[], PrincipalEntry> _dictionary = new Dictionary<byte[], PrincipalEntry>(new SidByteComparer());

	public PrincipalEntry GetOrAdd(PrincipalInfo principal, Func<PrincipalEntry> factory, out bool add)
	{
		if (principal == null)
			throw new ArgumentNullException(nameof(principal));
		if (principal.BinarySid == null)
			throw new ArgumentNullException(nameof(principal.BinarySid));

		lock (_lock)
		{
			PrincipalEntry value;
			if (!TryGet(principal, out value))
			{
				// The factory runs inside the lock, so it is called only when no entry exists yet;
				// if it throws, nothing is added.
				value = factory();
				_dictionary.Add(principal.BinarySid, value);
				add = true;
			}
			else
				add = false;

			return value;
		}
	}

	public bool TryGet(PrincipalInfo principal, out PrincipalEntry state)
	{
		if (principal == null)
			throw new ArgumentNullException(nameof(principal));
		if (principal.BinarySid == null)
			throw new ArgumentNullException(nameof(principal.BinarySid));

		lock (_lock)
		{
			if (_dictionary.ContainsKey(principal.BinarySid))
			{
				state = _dictionary[principal.BinarySid];
				return true;
			}
			else
			{
				state = null;
				return false;
			}
		}
	}
}
