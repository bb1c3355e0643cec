/*
 * Holds the server, credentials and deadlock retry settings for a connection. Equality covers
 * server, user name and password, ToString leaves out the password value, and Clone copies every
 * field.
 */
using System;
using System.Text;
using static Ellavan.Common.Sit.ReflectionLogger;

namespace Ellavan.SQLA.Sit.Configuration;

public class ConnectInfo : ICloneable
{
	private string server;

	private string userName;

	private string password;

	private int deadlockRetryCount;

	private int deadlockRetryTimeout;

	public string Server
	{
		get
		{
			return server;
		}
		set
		{
			server = value;
		}
	}

	public string UserName
	{
		get
		{
			return userName;
		}
		set
		{
			userName = value;
		}
	}

	[MaskValue]
	public string Password
	{
		get
		{
			return password;
		}
		set
		{
			password = value;
		}
	}

	public int DeadlockRetryCount
	{
		get
		{
			return deadlockRetryCount;
		}
		set
		{
			deadlockRetryCount = value;
		}
	}

	public int DeadlockRetryTimeout
	{
		get
		{
			return deadlockRetryTimeout;
		}
		set
		{
			deadlockRetryTimeout = value;
		}
	}

	/// <summary>
	/// Uses ordinal string.Equals, so the comparison is case-sensitive and two nulls match;
	/// DeadlockRetryCount and DeadlockRetryTimeout are not compared.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj is ConnectInfo connectInfo)
		{
			if (string.Equals(Server, connectInfo.Server) && string.Equals(UserName, connectInfo.UserName))
			{
				return string.Equals(Password, connectInfo.Password);
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Hashes the same three strings that Equals compares, counting null as 0, so all three null
	/// gives 0.
	/// </summary>
	public override int GetHashCode()
	{
		return (((Server != null) ? Server.GetHashCode() : 0) * 397 ^ ((UserName == null) ? 0 : UserName.GetHashCode())) * 397 ^ ((Password != null) ? Password.GetHashCode() : 0);
	}

	/// <summary>
	/// Server and UserName are appended as they are, while a fixed formatted string stands in the
	/// place of the password value.
	/// </summary>
	public override string ToString()
	{
		return new StringBuilder(FormatStrings.alm(1048361802)).Append(FormatStrings.alm(1048361798)).Append(FormatStrings.alm(1048361190))
			.Append(FormatStrings.alm(1048361764))
			.Append(Server)
			.Append(FormatStrings.alm(1048361775))
			.Append(FormatStrings.alm(1048361173))
			.Append(FormatStrings.alm(1048361764))
			.Append(UserName)
			.Append(FormatStrings.alm(1048361775))
			.Append(FormatStrings.alm(1048361178))
			.Append(FormatStrings.alm(1048361764))
			.Append(FormatStrings.alm(1048361163))
			.Append(FormatStrings.alm(1048361775))
			.Append('}')
			.ToString();
	}

	/// <summary>
	/// The copy shares its strings with the source, which is enough because strings are immutable.
	/// </summary>
	public object Clone()
	{
		return new ConnectInfo
		{
			Server = Server,
			UserName = UserName,
			Password = Password,
			DeadlockRetryCount = DeadlockRetryCount,
			DeadlockRetryTimeout = DeadlockRetryTimeout
		};
	}
}
