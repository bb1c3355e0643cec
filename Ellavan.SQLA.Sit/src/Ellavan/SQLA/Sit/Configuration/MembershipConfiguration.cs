/*
 * Mutable holder for the membership thread count, page size, retry count and retry timeout. Clone
 * copies all four ints, and because Equals is not overridden, instances compare by reference.
 */
using System;

namespace Ellavan.SQLA.Sit.Configuration;

public class MembershipConfiguration : ICloneable
{
	private int maxThreads;

	private int pageSize;

	private int retryCount;

	private int retryTimeout;

	public int MaxThreads
	{
		get
		{
			return maxThreads;
		}
		set
		{
			maxThreads = value;
		}
	}

	public int PageSize
	{
		get
		{
			return pageSize;
		}
		set
		{
			pageSize = value;
		}
	}

	public int RetryCount
	{
		get
		{
			return retryCount;
		}
		set
		{
			retryCount = value;
		}
	}

	public int RetryTimeout
	{
		get
		{
			return retryTimeout;
		}
		set
		{
			retryTimeout = value;
		}
	}

	/// <summary>
	/// Copying the four ints leaves no shared state between the source and the copy.
	/// </summary>
	public object Clone()
	{
		return new MembershipConfiguration
		{
			MaxThreads = MaxThreads,
			PageSize = PageSize,
			RetryCount = RetryCount,
			RetryTimeout = RetryTimeout
		};
	}
}
