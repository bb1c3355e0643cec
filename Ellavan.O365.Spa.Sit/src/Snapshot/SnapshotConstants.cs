/*
 * Holds fixed snapshot values: a 4096-byte buffer size for copying into archives and version
 * 4.0.0.0.
 */
using System;
namespace Ellavan.O365.Spa.Sit.Snapshot;

internal static class SnapshotConstants
{
	private static readonly int copyToArchiveBufferSize = 4096;

	private static readonly Version version = new Version(4, 0, 0, 0);

	public static int CopyToArchiveBufferSize => copyToArchiveBufferSize;

	public static Version Version => version;
}
