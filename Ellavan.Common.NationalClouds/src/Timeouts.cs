/*
 * Holds Timeout.Infinite (-1 ms) as a TimeSpan, the default wait used by RunSingleInstance.
 */
using System;
using System.Threading;

internal sealed class Timeouts
{
	public static readonly TimeSpan InfiniteTimeout = new TimeSpan(0, 0, 0, 0, Timeout.Infinite);
}
