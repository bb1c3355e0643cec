using System;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.Snapshot
{
	/// <summary>
	/// Serializes access to a temporary archive folder through a mutex named after its path.
	/// </summary>
	internal class SnapshotTempSynchronizedExecutor
	{
		private static readonly string synchronizationMutexPrefix = "Ellavan.O365.AzureAd.TemporaryFileArchive";

		public static void ExecuteDecompressAction(string path, Action action)
		{
			string mutexName = GetMutexName(path);
			// Decompression and retention take the same mutex, so cleanup cannot delete files
			// that are being unpacked.
			SynchronizationHelper.SynchronousRun(action, mutexName);
		}

		public static void ExecuteRetentionAction(string path, Action action)
		{
			string mutexName = GetMutexName(path);
			SynchronizationHelper.SynchronousRun(action, mutexName);
		}

		private static string GetMutexName(string path)
		{
			// The path is part of the mutex name, so different folders do not block each other.
			return synchronizationMutexPrefix + '-' + path;
		}
	}
}
