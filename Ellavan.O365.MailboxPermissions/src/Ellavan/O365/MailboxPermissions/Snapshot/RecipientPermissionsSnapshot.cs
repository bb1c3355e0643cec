/*
 * Stores recipient permission entries in a file database opened from a path and answers every
 * lookup through that database's identity index. Append writes straight to storage, while
 * TryAppend first checks the index and adds an entry only if no entry with that identity exists.
 * Both are synchronized on the instance, so another append on the same object cannot slip between
 * TryAppend's check and its write. Enumeration reads the storage directly.
 */
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
	/// <summary>
	/// Holds recipient permission entries in a file database whose identity index serves all
	/// lookups; several entries may share one identity.
	/// </summary>
	public class RecipientPermissionsSnapshot : Snapshot<PSRecipientPermission>, IRecipientPermissionsSnapshot
	{
		private readonly FileDatabase<PSRecipientPermission> storage;

		public RecipientPermissionsSnapshot(string path)
		{
			storage = RecipientPermissionStorageFactory.Create(path);
		}

		public void Dispose()
		{
			storage.Dispose();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void Append(PSRecipientPermission item)
		{
			storage.Append(item);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public override bool TryAppend(PSRecipientPermission item)
		{
			// Calling Contains and then Append while holding the lock works because the
			// Synchronized monitor is re-entrant on the same thread.
			if (Contains(item.Identity))
			{
				return false;
			}
			Append(item);
			return true;
		}

		public override IEnumerator<PSRecipientPermission> GetEnumerator()
		{
			return this.storage.GetEnumerator();
		}

		public IEnumerable<PSRecipientPermission> FindAllByIdentity(string identity)
		{
			if (!storage.Schema.GetIndex(RecipientPermissionStorageFactory.IdentityMapIndex).TryGetData(identity, out var data))
			{
				// An unknown identity yields an empty list instead of null, so callers can
				// enumerate the result at once.
				return new List<PSRecipientPermission>();
			}
			return data;
		}

		public IEnumerable<PSRecipientPermission> FindAllByIdentity(IEnumerable<string> identities)
		{
			IDataMap<string, PSRecipientPermission> index = storage.Schema.GetIndex(RecipientPermissionStorageFactory.IdentityMapIndex);
			// This is a deferred iterator, so the index is queried only as the result is
			// enumerated. Identities with no entries are skipped, and an identity repeated in the
			// input yields its entries again.
			foreach (string identity in identities)
			{
				if (index.TryGetData(identity, out var data) && data != null)
				{
					foreach (PSRecipientPermission item in data)
					{
						yield return item;
					}
				}
			}
		}

		public override PSRecipientPermission FindByIdentity(string identity)
		{
			// The result of TryGetFirst is not checked, so for an unknown identity the method
			// returns whatever TryGetFirst left in data.
			storage.Schema.GetIndex(RecipientPermissionStorageFactory.IdentityMapIndex).TryGetFirst(identity, out var data);
			return data;
		}

		public override bool Contains(string identity)
		{
			return storage.Schema.GetIndex(RecipientPermissionStorageFactory.IdentityMapIndex).ItemsCount(identity) > 0;
		}
	}
}
