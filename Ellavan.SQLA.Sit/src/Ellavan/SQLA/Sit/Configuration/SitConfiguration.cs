/*
 * Holds the SIT thread count and two lists of omitted paths and types. The lists are exposed
 * directly, so callers edit them in place. Equality and hashing depend only on OmitPaths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.SQLA.Sit.Configuration;

public class SitConfiguration : ICloneable
{
	private int threadsCount;

	private readonly List<string> omitPaths = new List<string>();

	private readonly List<string> omitTypes = new List<string>();

	public int ThreadsCount
	{
		get
		{
			return threadsCount;
		}
		set
		{
			threadsCount = value;
		}
	}

	public List<string> OmitPaths => omitPaths;

	public List<string> OmitTypes => omitTypes;

	/// <summary>
	/// SequenceEqual makes order matter, so [a, b] and [b, a] are not equal.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj is SitConfiguration sitConfiguration)
		{
			return OmitPaths.SequenceEqual(sitConfiguration.OmitPaths);
		}
		return false;
	}

	/// <summary>
	/// XOR ignores order and cancels pairs, so [a, a] hashes to 0 like an empty list; equal
	/// sequences still always give equal hashes.
	/// </summary>
	public override int GetHashCode()
	{
		int hashCode = 0;
		foreach (string omitPath in OmitPaths)
		{
			hashCode ^= EqualityComparer<string>.Default.GetHashCode(omitPath);
		}
		return hashCode;
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder(FormatStrings.alm(1048361737));
		stringBuilder.Append(FormatStrings.alm(1048361798)).Append(FormatStrings.alm(1048361135)).Append(FormatStrings.alm(1048361764));
		foreach (string omitPath in OmitPaths)
		{
			stringBuilder.Append(FormatStrings.alm(1048361764)).Append(omitPath).Append(FormatStrings.alm(1048361775));
		}
		return stringBuilder.Append('}').ToString();
	}

	/// <summary>
	/// New lists are filled with AddRange, so later edits to either object's lists do not affect
	/// the other.
	/// </summary>
	public object Clone()
	{
		SitConfiguration sitConfiguration = new SitConfiguration();
		sitConfiguration.ThreadsCount = ThreadsCount;
		sitConfiguration.OmitPaths.AddRange(OmitPaths);
		sitConfiguration.OmitTypes.AddRange(OmitTypes);
		return sitConfiguration;
	}
}
