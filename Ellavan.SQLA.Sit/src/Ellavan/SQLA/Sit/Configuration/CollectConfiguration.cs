/*
 * Groups the four settings objects for a collect run (connection, debug snapshot, SIT and
 * membership) in a holder whose references are fixed at construction. The parameterless
 * constructor fills in defaults, and the other constructor takes ready-made parts. Equals,
 * GetHashCode and ToString cover the connection, debug and SIT parts, and Clone copies all four
 * parts, so the copy shares no settings object with the source.
 */
using System;
using System.Text;

namespace Ellavan.SQLA.Sit.Configuration;

public class CollectConfiguration : ICloneable
{
	private readonly ConnectInfo connectInfo;

	private readonly DebugConfiguration debugConfiguration;

	private readonly SitConfiguration sitConfiguration;

	private readonly MembershipConfiguration membershipConfiguration;

	public ConnectInfo ConnectInfo => connectInfo;

	public DebugConfiguration DebugConfiguration => debugConfiguration;

	public SitConfiguration SitConfiguration => sitConfiguration;

	public MembershipConfiguration MembershipConfiguration => membershipConfiguration;

	/// <summary>
	/// Defaults are 3 deadlock retries with a 10000 timeout, 5 SIT threads, 10 membership threads,
	/// pages of 200 and no membership retries; server, user name and password stay null.
	/// </summary>
	public CollectConfiguration()
	{
		connectInfo = new ConnectInfo
		{
			DeadlockRetryCount = 3,
			DeadlockRetryTimeout = 10000
		};
		debugConfiguration = new DebugConfiguration
		{
			SnaphotType = SnaphotType.Zip
		};
		sitConfiguration = new SitConfiguration
		{
			ThreadsCount = 5
		};
		membershipConfiguration = new MembershipConfiguration
		{
			MaxThreads = 10,
			PageSize = 200,
			RetryCount = 0,
			RetryTimeout = 10000
		};
	}

	/// <summary>
	/// Stores the given parts as they are, nulls included; a null part later makes Clone throw a
	/// NullReferenceException.
	/// </summary>
	public CollectConfiguration(ConnectInfo connectInfo, DebugConfiguration debugConfiguration, SitConfiguration sitConfiguration, MembershipConfiguration membershipConfiguration)
	{
		this.connectInfo = connectInfo;
		this.debugConfiguration = debugConfiguration;
		this.sitConfiguration = sitConfiguration;
		this.membershipConfiguration = membershipConfiguration;
	}

	public override bool Equals(object obj)
	{
		if (obj is CollectConfiguration collectConfiguration)
		{
			if (object.Equals(ConnectInfo, collectConfiguration.ConnectInfo) && object.Equals(DebugConfiguration, collectConfiguration.DebugConfiguration))
			{
				return object.Equals(SitConfiguration, collectConfiguration.SitConfiguration);
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Combines the same three parts that Equals compares, counting a null part as 0; with part
	/// hashes 1, 2 and 3 the result is (1*397 ^ 2)*397 ^ 3.
	/// </summary>
	public override int GetHashCode()
	{
		return (((ConnectInfo != null) ? ConnectInfo.GetHashCode() : 0) * 397 ^ ((DebugConfiguration == null) ? 0 : DebugConfiguration.GetHashCode())) * 397 ^ ((SitConfiguration != null) ? SitConfiguration.GetHashCode() : 0);
	}

	public override string ToString()
	{
		return new StringBuilder(FormatStrings.alm(1048361837)).Append(FormatStrings.alm(1048361798)).Append(FormatStrings.alm(1048361802))
			.Append(FormatStrings.alm(1048361764))
			.Append((object)ConnectInfo)
			.Append(FormatStrings.alm(1048361775))
			.Append(FormatStrings.alm(1048361750))
			.Append(FormatStrings.alm(1048361764))
			.Append((object)DebugConfiguration)
			.Append(FormatStrings.alm(1048361775))
			.Append(FormatStrings.alm(1048361737))
			.Append(FormatStrings.alm(1048361764))
			.Append((object)SitConfiguration)
			.Append(FormatStrings.alm(1048361775))
			.Append('}')
			.ToString();
	}

	public object Clone()
	{
		return new CollectConfiguration(ConnectInfo.Clone() as ConnectInfo, DebugConfiguration.Clone() as DebugConfiguration, SitConfiguration.Clone() as SitConfiguration, MembershipConfiguration.Clone() as MembershipConfiguration);
	}
}
