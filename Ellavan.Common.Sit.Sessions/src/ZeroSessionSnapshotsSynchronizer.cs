/*
 * Tracks which operations are in progress for each zero-session snapshot key, stored as
 * SnapshotStatus flags in a dictionary guarded by one lock. Creating, removing and calculating
 * metrics are exclusive: they succeed only when the key has no entry, and their unlock removes it.
 * The three upload operations may run together, but each refuses a key that is being created or
 * removed or already carries its own flag. Their unlock clears only their own flag and drops the
 * entry once no other upload flag remains. Callers pair each successful TryLock call with its
 * matching Unlock call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Sessions
{
	public class ZeroSessionSnapshotsSynchronizer
	{
		private object instanceSyncObject;
		/// <summary>
		/// Absent keys are idle; with matched lock and unlock calls, an entry exists only while at
		/// least one operation holds the key.
		/// </summary>
		private Dictionary<ZeroSessionSnapshotKey, SnapshotStatus>
			StatusMap { get; set; }

		public ZeroSessionSnapshotsSynchronizer()
		{
			StatusMap = new Dictionary<ZeroSessionSnapshotKey, SnapshotStatus>();
			instanceSyncObject = new object();
		}

		public SnapshotStatus GetSnapshotStatus(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				SnapshotStatus status;
				if (StatusMap.TryGetValue(key, out status))
					return status;
			}
			// Reached only when the key has no entry, meaning no operation currently holds it.
			return SnapshotStatus.Unknown;
		}

		public bool TryLockSnapshotForCreating(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				// Fails on any existing entry, including one held only by uploads, so creation
				// never overlaps another operation.
				if (StatusMap.ContainsKey(key))
					return false;
				StatusMap.Add(key, SnapshotStatus.Creating);
				return true;
			}
		}

		public bool TryLockSnapshotForRemoving(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				if (StatusMap.ContainsKey(key))
					return false;
				StatusMap.Add(key, SnapshotStatus.Removing);
				return true;
			}
		}

		public bool TryLockSnapshotForCopyToHistoricalSession(ZeroSessionSnapshotKey key)
		{
			bool result;
			lock (instanceSyncObject)
			{
				SnapshotStatus status;
				if (StatusMap.TryGetValue(key, out status))
				{
					// Another upload flag does not block; for example, a status of
					// UploadingToDatabase becomes UploadingToDatabase |
					// UploadingToHistoricalSession.
					if (HasFlag(status, SnapshotStatus.Creating) ||
						HasFlag(status, SnapshotStatus.Removing) ||
						HasFlag(status, SnapshotStatus.UploadingToHistoricalSession))
						result = false;
					else
					{
						StatusMap[key] = status | SnapshotStatus.UploadingToHistoricalSession;
						result = true;
					}
				}
				else
				{
					// No entry means the key is idle, so this upload flag alone becomes its
					// status.
					StatusMap.Add(key, SnapshotStatus.UploadingToHistoricalSession);
					result = true;
				}
			}
			return result;
		}

		public bool TryLockSnapshotForUploadingToAuditCore(ZeroSessionSnapshotKey key)
		{
			bool result;
			lock (instanceSyncObject)
			{
				SnapshotStatus status;
				if (StatusMap.TryGetValue(key, out status))
				{
					if (HasFlag(status, SnapshotStatus.Creating) ||
						HasFlag(status, SnapshotStatus.Removing) ||
						HasFlag(status, SnapshotStatus.UploadingToAuditCore))
						result = false;
					else
					{
						StatusMap[key] = status | SnapshotStatus.UploadingToAuditCore;
						result = true;
					}
				}
				else
				{
					StatusMap.Add(key, SnapshotStatus.UploadingToAuditCore);
					result = true;
				}
			}
			return result;
		}

		public bool TryLockSnapshotForUploadingToDatabase(ZeroSessionSnapshotKey key)
		{
			bool result;
			lock (instanceSyncObject)
			{
				SnapshotStatus status;
				if (StatusMap.TryGetValue(key, out status))
				{
					if (HasFlag(status, SnapshotStatus.Creating) ||
						HasFlag(status, SnapshotStatus.Removing) ||
						HasFlag(status, SnapshotStatus.UploadingToDatabase))
						result = false;
					else
					{
						StatusMap[key] = status | SnapshotStatus.UploadingToDatabase;
						result = true;
					}
				}
				else
				{
					StatusMap.Add(key, SnapshotStatus.UploadingToDatabase);
					result = true;
				}
			}
			return result;
		}

		public bool TryLockSnapshotForCalculatingMetrics(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				if (StatusMap.ContainsKey(key))
					return false;
				// Recorded as Creating, not CalculatingMetrics, so GetSnapshotStatus reports
				// Creating and every upload lock refuses the key until it is released.
				StatusMap.Add(key, SnapshotStatus.Creating);
				return true;
			}
		}

		public void UnlockSnapshotAfterCreating(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				// Removes the whole entry; removing a key with no entry does nothing.
				StatusMap.Remove(key);
			}
		}

		public void UnlockSnapshotAfterRemoving(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				StatusMap.Remove(key);
			}
		}

		public void UnlockSnapshotAfterCopyToHistoricalSession(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				// Indexing requires an entry, so calling this without a successful copy lock
				// throws KeyNotFoundException. Worked case: status 0x6 (historical plus database)
				// keeps 0x4, while status 0x2 alone is removed.
				if (HasFlag(StatusMap[key], SnapshotStatus.UploadingToDatabase) ||
					HasFlag(StatusMap[key], SnapshotStatus.UploadingToAuditCore))
					StatusMap[key] &= ~SnapshotStatus.UploadingToHistoricalSession;
				else
					StatusMap.Remove(key);
			}
		}
		public void UnlockSnapshotAfterUploadingToDatabase(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				if (HasFlag(StatusMap[key], SnapshotStatus.UploadingToHistoricalSession) ||
					HasFlag(StatusMap[key], SnapshotStatus.UploadingToAuditCore))
					StatusMap[key] &= ~SnapshotStatus.UploadingToDatabase;
				else
					StatusMap.Remove(key);
			}
		}

		public void UnlockSnapshotAfterUploadingToAuditCore(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				if (HasFlag(StatusMap[key], SnapshotStatus.UploadingToHistoricalSession) ||
					HasFlag(StatusMap[key], SnapshotStatus.UploadingToDatabase))
					StatusMap[key] &= ~SnapshotStatus.UploadingToAuditCore;
				else
					StatusMap.Remove(key);
			}
		}

		public void UnlockSnapshotAfterCalculatingMetrics(ZeroSessionSnapshotKey key)
		{
			lock (instanceSyncObject)
			{
				StatusMap.Remove(key);
			}
		}

		/// <summary>
		/// True only when every bit of flag is set; for example, status 0xC with flag 0x4 masks to
		/// 0x4, so the result is true.
		/// </summary>
		private static bool HasFlag(SnapshotStatus status, SnapshotStatus flag)
		{
			return (status & flag) == flag;
		}

		public override string ToString()
		{
			StringBuilder sb;
			lock (instanceSyncObject)
			{
				// Each entry starts on a new line, so the text begins with a line break and is
				// empty when no key is held.
				sb = new StringBuilder();
				foreach (var pair in StatusMap)
				{
					sb.AppendLine().Append(pair.Key).Append(' ').Append('-').Append(' ').Append(pair.Value);
				}
			}
			return sb.ToString();
		}
	}

	[Flags]
	public enum SnapshotStatus
	{
		Creating = 0x1,
		UploadingToHistoricalSession = 0x2,
		
		UploadingToDatabase = 0x4,
		UploadingToAuditCore = 0x8,

		CalculatingMetrics = 0x16,

		Removing = 0x32,

		Unknown = 0x64
	}
}
