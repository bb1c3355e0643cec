/*
 * Tracks which operations are under way on each snapshot so that concurrent tasks can claim and
 * release it, and every member works on one dictionary under one lock object. Creating, removing
 * and calculating metrics are claimed only when the key has no entry at all. The three uploads
 * (historical session, audit core, database) can overlap, and each is refused only while Creating,
 * Removing or its own flag is set. Each TryLock that returns true is matched by the Unlock of the
 * same operation. An upload unlock clears its own flag while another upload flag remains, and
 * deletes the entry otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Ellavan.Spa.Common.Sit.Catalog;
using Ellavan.Spa.Common.Sit.Catalog.Data;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task.Container
{
	internal class ZeroSessionSnapshotsSynchronizer
	{
		/// <summary>
		/// Guards every read and write of _snapshotStatuses, and each public member holds it for
		/// its whole body.
		/// </summary>
		private readonly object _synchLockKey;
		/// <summary>
		/// A missing key means nothing is under way; a present value is a bitwise combination of
		/// SnapshotStatus flags.
		/// </summary>
		private readonly Dictionary<SnapshotKey, SnapshotStatus> _snapshotStatuses;
		public ZeroSessionSnapshotsSynchronizer()
		{
			_snapshotStatuses = new Dictionary<SnapshotKey, SnapshotStatus>();
			_synchLockKey = new object();
		}
		public SnapshotStatus GetSnapshotStatus(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				// The ref overload sets ResultOfNotMono only once the lock is taken, so the
				// finally block exits the monitor only if it was entered; every member below
				// repeats this pattern.
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				SnapshotStatus snapshotStatus;
				// A key with no entry reports Unknown rather than throwing.
				if (!_snapshotStatuses.TryGetValue(snapshotKey, out snapshotStatus))
					return SnapshotStatus.Unknown;
				return snapshotStatus;
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		
		public bool TryLockSnapshotForCreating(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				System.Collections.Generic.IDictionary<Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder.SnapshotKey, SnapshotStatus> MyIDictionaryOfSnapshotKeyToSnapshotStatus;
				// Any entry, whatever its flags, refuses the claim, so creating cannot start
				// alongside any other tracked operation.
				if ((MyIDictionaryOfSnapshotKeyToSnapshotStatus=_snapshotStatuses).ContainsKey(snapshotKey))
					return false;
				// Add cannot hit a duplicate key here because the key was just checked under the
				// same lock.
				_snapshotStatuses.Add(snapshotKey, SnapshotStatus.Creating);
				return true;
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public bool TryLockSnapshotForCalculatingMetrics(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				System.Collections.Generic.IDictionary<Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder.SnapshotKey, SnapshotStatus> MyIDictionaryOfSnapshotKeyToSnapshotStatus;
				// Uses the same all-or-nothing check as creating: metrics are claimed only for a
				// key with no entry.
				if ((MyIDictionaryOfSnapshotKeyToSnapshotStatus=_snapshotStatuses).ContainsKey(snapshotKey))
					return false;
				_snapshotStatuses.Add(snapshotKey, SnapshotStatus.CalculatingMetrics);
				return true;
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public bool TryLockSnapshotForRemoving(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				System.Collections.Generic.IDictionary<Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder.SnapshotKey, SnapshotStatus> MyIDictionaryOfSnapshotKeyToSnapshotStatus;
				// Removing likewise requires that no operation of any kind is recorded for the
				// key.
				if ((MyIDictionaryOfSnapshotKeyToSnapshotStatus=_snapshotStatuses).ContainsKey(snapshotKey))
					return false;
				_snapshotStatuses.Add(snapshotKey, SnapshotStatus.Removing);
				return true;
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public bool TryLockSnapshotForCopyToHistoricalSession(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			SnapshotStatus snapshotStatus;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				if (_snapshotStatuses.TryGetValue(snapshotKey, out snapshotStatus))
				{
					// Example: an entry holding UploadingToDatabase passes this check and becomes
					// UploadingToDatabase | UploadingToHistoricalSession. A second copy request
					// for the same key is then refused by the last test.
					if ((HasFlag(snapshotStatus, SnapshotStatus.Creating)) || (HasFlag(snapshotStatus, SnapshotStatus.Removing)) || (HasFlag(snapshotStatus, SnapshotStatus.UploadingToHistoricalSession)))
						return false;
					// The OR keeps the flags of other uploads already recorded for the same
					// snapshot.
					_snapshotStatuses[snapshotKey] |= SnapshotStatus.UploadingToHistoricalSession;
					return true;
				}
				// With no entry, the upload starts a new entry holding only its own flag.
				_snapshotStatuses.Add(snapshotKey, SnapshotStatus.UploadingToHistoricalSession);
				return true;
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public bool TryLockSnapshotForUploadingToAuditCore(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			SnapshotStatus snapshotStatus;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				if (_snapshotStatuses.TryGetValue(snapshotKey, out snapshotStatus))
				{
					// An audit core upload may overlap the other two uploads, but not creating,
					// removing or a second audit core upload.
					if ((HasFlag(snapshotStatus, SnapshotStatus.Creating)) || (HasFlag(snapshotStatus, SnapshotStatus.Removing)) || (HasFlag(snapshotStatus, SnapshotStatus.UploadingToAuditCore)))
						return false;
					_snapshotStatuses[snapshotKey] |= SnapshotStatus.UploadingToAuditCore;
					return true;
				}
				_snapshotStatuses.Add(snapshotKey, SnapshotStatus.UploadingToAuditCore);
				return true;
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public bool TryLockSnapshotForUploadingToDatabase(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			SnapshotStatus snapshotStatus;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				if (_snapshotStatuses.TryGetValue(snapshotKey, out snapshotStatus))
				{
					// A database upload follows the same rule: it is refused only by Creating,
					// Removing or its own flag.
					if ((HasFlag(snapshotStatus, SnapshotStatus.Creating)) || (HasFlag(snapshotStatus, SnapshotStatus.Removing)) || (HasFlag(snapshotStatus, SnapshotStatus.UploadingToDatabase)))
						return false;
					_snapshotStatuses[snapshotKey] |= SnapshotStatus.UploadingToDatabase;
					return true;
				}
				_snapshotStatuses.Add(snapshotKey, SnapshotStatus.UploadingToDatabase);
				return true;
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public void UnlockSnapshotAfterCreating(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				System.Threading.Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				// Removes the entry outright without looking at its flags; Dictionary.Remove
				// returns false instead of throwing when the key is absent.
				_snapshotStatuses.Remove(snapshotKey);
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public void UnlockSnapshotAfterRemoving(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				// As after creating, the whole entry goes, and a missing key is ignored.
				_snapshotStatuses.Remove(snapshotKey);
			}
			finally
			{
				if(ResultOfNotMono)
					Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public void UnlockSnapshotAfterCopyToHistoricalSession(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				// The indexer throws KeyNotFoundException when the key has no entry, so this must
				// only follow a successful TryLockSnapshotForCopyToHistoricalSession.
				if ((HasFlag(_snapshotStatuses[snapshotKey], SnapshotStatus.UploadingToDatabase)) ||
					(HasFlag(_snapshotStatuses[snapshotKey], SnapshotStatus.UploadingToAuditCore)))
				{
					// Example: UploadingToHistoricalSession | UploadingToAuditCore becomes
					// UploadingToAuditCore, which leaves the audit core claim in place.
					_snapshotStatuses[snapshotKey] &= (~SnapshotStatus.UploadingToHistoricalSession);
				}
				else
				{
					// No other upload flag is set, so the entry is dropped and the key reads as
					// Unknown again.
					_snapshotStatuses.Remove(snapshotKey);
				}
			}
			finally
			{
				if(ResultOfNotMono)
					Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public void UnlockSnapshotAfterUploadingToDatabase(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				// Mirrors the historical session unlock: only the database flag is cleared while
				// another upload is still recorded, and the indexer again throws if the key has no
				// entry.
				if ((HasFlag(_snapshotStatuses[snapshotKey], SnapshotStatus.UploadingToHistoricalSession)) ||
					(HasFlag(_snapshotStatuses[snapshotKey], SnapshotStatus.UploadingToAuditCore)))
				{
					_snapshotStatuses[snapshotKey] &= (~SnapshotStatus.UploadingToDatabase);
				}
				else
				{
					_snapshotStatuses.Remove(snapshotKey);
				}
			}
			finally
			{
				if(ResultOfNotMono)
					Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public void UnlockSnapshotAfterUploadingToAuditCore(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				// Only the audit core flag is cleared while a historical session or database
				// upload is still recorded; otherwise the entry is removed.
				if ((HasFlag(_snapshotStatuses[snapshotKey], SnapshotStatus.UploadingToHistoricalSession)) ||
					(HasFlag(_snapshotStatuses[snapshotKey], SnapshotStatus.UploadingToDatabase)))
				{
					_snapshotStatuses[snapshotKey] &= (~SnapshotStatus.UploadingToAuditCore);
				}
				else
				{
					_snapshotStatuses.Remove(snapshotKey);
				}
			}
			finally
			{
				if(ResultOfNotMono)
					Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		public void UnlockSnapshotAfterCalculatingMetrics(SnapshotKey snapshotKey)
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				// Drops the whole entry, whatever flags it holds.
				_snapshotStatuses.Remove(snapshotKey);
			}
			finally
			{
				if(ResultOfNotMono)
					Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
		private static bool HasFlag(SnapshotStatus snapshotStatus, SnapshotStatus snapshotStatusToCheck)
		{
			// True only when every bit of snapshotStatusToCheck is also set in snapshotStatus.
			return ((snapshotStatus & snapshotStatusToCheck) == snapshotStatusToCheck);
		}
		public override string ToString()
		{
			object moreEscapeAttr_synchLockKey = _synchLockKey;
			bool ResultOfNotMono = false;
			try
			{
				Monitor.Enter(moreEscapeAttr_synchLockKey, ref ResultOfNotMono);
				System.Text.StringBuilder MyStringBuilder = new System.Text.StringBuilder();
				foreach (KeyValuePair<SnapshotKey, SnapshotStatus> ExaminedKeyValuePair in _snapshotStatuses)
				{
					// Each entry starts on a new line as the key, " - ", then the status. The
					// result therefore begins with a line break and is empty when nothing is
					// tracked.
					MyStringBuilder.AppendLine()
							.Append(ExaminedKeyValuePair.Key)
							.Append(' ')
							.Append('-')
							.Append(' ')
							.Append(ExaminedKeyValuePair.Value);
				}
				return MyStringBuilder.ToString();
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr_synchLockKey);
			}
		}
	}
}
