/*
 * Read-only view of a snapshot file of PSMailbox records. It opens three lookup maps from
 * MailboxStorageFactory on the same path, keyed by Exchange object id, by user principal name and
 * by name. Each Find method returns the first record stored under its key, or null when the map
 * yields no sequence. Enumeration reads the file again through a reader built by CreateReader, and
 * Append throws. Dispose releases the maps and sets the fields to null, so a second call disposes
 * nothing again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
	public class MailboxObjectSnapshot : Snapshot<PSMailbox>, IDisposable
	{
		private string snapshotPath;

		private IDataMap<Guid, PSMailbox> exchangeIdMap;

		private IDataMap<string, PSMailbox> upnMap;

		private IDataMap<string, PSMailbox> nameMap;

		public MailboxObjectSnapshot(string mailboxSnapshotPath)
		{
			this.snapshotPath = mailboxSnapshotPath;
			this.exchangeIdMap = MailboxStorageFactory.GetExchangeIdMap(mailboxSnapshotPath);
			this.upnMap = MailboxStorageFactory.GetUpnMap(mailboxSnapshotPath);
			this.nameMap = MailboxStorageFactory.GetNameMap(mailboxSnapshotPath);
		}

		/// <summary>
		/// If several records share the Guid, only the first is returned. A null sequence gives
		/// null, and an empty one also gives null through FirstOrDefault.
		/// </summary>
		public PSMailbox FindByExhangeObjectId(Guid identity)
		{
			IEnumerable<PSMailbox> enumerable;
			this.exchangeIdMap.TryGetData(identity, out enumerable);
			if (enumerable == null)
			{
				return null;
			}
			return enumerable.FirstOrDefault<PSMailbox>();
		}

		public PSMailbox FindByUserPrincipalName(string upn)
		{
			IEnumerable<PSMailbox> enumerable;
			this.upnMap.TryGetData(upn, out enumerable);
			if (enumerable == null)
			{
				return null;
			}
			return enumerable.FirstOrDefault<PSMailbox>();
		}

		/// <summary>
		/// Identity lookups and Contains(string) both go through nameMap, so an identity here has
		/// to match the key that map was built on.
		/// </summary>
		public override PSMailbox FindByIdentity(string identity)
		{
			IEnumerable<PSMailbox> enumerable;
			this.nameMap.TryGetData(identity, out enumerable);
			if (enumerable == null)
			{
				return null;
			}
			return enumerable.FirstOrDefault<PSMailbox>();
		}

		/// <summary>
		/// Checks the Exchange-id map, unlike Contains(string), which checks the name map.
		/// </summary>
		public bool Contains(Guid identity)
		{
			return this.exchangeIdMap.ItemsCount(identity) > 0;
		}

		public override bool Contains(string identity)
		{
			return this.nameMap.ItemsCount(identity) > 0;
		}

		public override void Append(PSMailbox item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// After this call the map fields are null, so the Find and Contains methods throw
		/// NullReferenceException if they are used again.
		/// </summary>
		public void Dispose()
		{
			if (this.exchangeIdMap != null)
			{
				this.exchangeIdMap.Dispose();
			}
			this.exchangeIdMap = null;
			if (this.upnMap != null)
			{
				this.upnMap.Dispose();
			}
			this.upnMap = null;
			if (this.nameMap != null)
			{
				this.nameMap.Dispose();
			}
			this.nameMap = null;
		}

		public override IEnumerator<PSMailbox> GetEnumerator()
		{
			// Passes a factory delegate rather than an open reader, so ReaderEnumerator decides
			// when CreateReader is invoked and the file is opened.
			return new ReaderEnumerator<PSMailbox>(new Func<ICollectionReader<PSMailbox>>(this.CreateReader));
		}

		private ICollectionReader<PSMailbox> CreateReader()
		{
			return MailboxStorageFactory.CreateCollectionReader(this.snapshotPath);
		}
	}
}
