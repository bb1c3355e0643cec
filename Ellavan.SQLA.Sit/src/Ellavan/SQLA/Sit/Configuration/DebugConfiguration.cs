/*
 * Carries the snapshot format for debug output; equality, hashing and cloning all use that single
 * value.
 */
using System;
using System.Text;

namespace Ellavan.SQLA.Sit.Configuration;

public class DebugConfiguration : ICloneable
{
	private SnaphotType snaphotType;

	public SnaphotType SnaphotType
	{
		get
		{
			return snaphotType;
		}
		set
		{
			snaphotType = value;
		}
	}

	public override bool Equals(object obj)
	{
		if (obj is DebugConfiguration debugConfiguration)
		{
			return SnaphotType == debugConfiguration.SnaphotType;
		}
		return false;
	}

	/// <summary>
	/// The enum's underlying number serves as the hash, so equal types always hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return (int)SnaphotType;
	}

	public override string ToString()
	{
		return new StringBuilder(FormatStrings.alm(1048361750)).Append(FormatStrings.alm(1048361798)).Append(FormatStrings.alm(1048361149))
			.Append(FormatStrings.alm(1048361764))
			.Append((object)SnaphotType)
			.Append(FormatStrings.alm(1048361775))
			.Append('}')
			.ToString();
	}

	/// <summary>
	/// Copying the one enum field gives a fully independent copy.
	/// </summary>
	public object Clone()
	{
		return new DebugConfiguration
		{
			SnaphotType = SnaphotType
		};
	}
}
