/*
 * Keeps recipients in a collection at a path, plus four lookup maps keyed by SID, primary SMTP
 * address, name and Exchange object id. Append opens a transactional writer on first use, writes
 * the item and then adds it to every map, so all lookups see it at once. Dispose closes the maps
 * and then commits and disposes the writer, which means appended items are committed only at
 * disposal. Enumeration ignores the maps and opens a collection reader from the path.
 */
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
	public class RecipientSnapshot : Snapshot<PSRecipient>, IRecipientSnapshot
	{
		private readonly SnapshotDataMap<Guid, PSRecipient> exchIdMap;

		private readonly SnapshotDataMap<string, PSRecipient> nameMap;

		private readonly string collectionPath;

		private readonly SnapshotDataMap<string, PSRecipient> sidMap;

		private readonly SnapshotDataMap<string, PSRecipient> upnMap;

		/// <summary>
		/// Stays null until the first Append. If nothing is appended, Dispose skips both Commit and
		/// Dispose on it.
		/// </summary>
		private ITransactionalWriter<PSRecipient> writer;

		public RecipientSnapshot(string path)
		{
			this.collectionPath = path;
			this.sidMap = new SnapshotDataMap<string, PSRecipient>(RecipientStorageFactory.GetSidMap(path));
			this.upnMap = new SnapshotDataMap<string, PSRecipient>(RecipientStorageFactory.GetUpnMap(path));
			this.nameMap = new SnapshotDataMap<string, PSRecipient>(RecipientStorageFactory.GetNameMap(path));
			this.exchIdMap = new SnapshotDataMap<Guid, PSRecipient>(RecipientStorageFactory.GetExchIdMap(path));
		}

		public void Dispose()
		{
			this.sidMap.Dispose();
			this.upnMap.Dispose();
			this.nameMap.Dispose();
			this.exchIdMap.Dispose();
			this.writer?.Commit();
			this.writer?.Dispose();
		}

		public bool ContainsSecurityIdentifier(SecurityIdentifier identity)
		{
			// Keys are the SID's string form, which must match the item.Sid strings added in
			// Append.
			return this.sidMap.ItemsCount(identity.Value) > 0;
		}

		public override bool Contains(string identity)
		{
			return this.nameMap.ItemsCount(identity) > 0;
		}

		public bool ContainsUpn(string upn)
		{
			return this.upnMap.ItemsCount(upn) > 0;
		}

		public override void Append(PSRecipient item)
		{
			if (writer == null)
			{
				writer = new RecipientStorageFactory().CreateWriter(collectionPath);
			}
			this.writer.Append(item);
			this.exchIdMap.Add(item.ExchangeObjectId, item);
			// The UPN map is filled from PrimarySmtpAddress, so ContainsUpn and
			// FindByUserPrincipalName match on that address.
			this.upnMap.Add(item.PrimarySmtpAddress, item);
			this.sidMap.Add(item.Sid, item);
			this.nameMap.Add(item.Name, item);
		}

		public bool Contains(Guid exchObjectId)
		{
			return this.exchIdMap.ItemsCount(exchObjectId) > 0;
		}

		public override IEnumerator<PSRecipient> GetEnumerator()
		{
			// A factory is passed instead of a reader, so the collection is opened only when the
			// enumerator needs it.
			return new ReaderEnumerator<PSRecipient>(() => RecipientStorageFactory.CreateCollectionReader(this.collectionPath));
		}

		public PSRecipient FindBySecurityIdentifier(SecurityIdentifier identity)
		{
			// The TryGetData result is ignored and the null check covers a missing key. When
			// several recipients share a SID, the first one is returned.
			this.sidMap.TryGetData(identity.Value, out var recipients);
			if (recipients == null)
			{
				return null;
			}
			return recipients.FirstOrDefault();
		}

		public override PSRecipient FindByIdentity(string identity)
		{
			this.nameMap.TryGetData(identity, out var recipients);
			if (recipients == null)
			{
				return null;
			}
			return recipients.FirstOrDefault();
		}

		public PSRecipient FindByExchangeObjectId(Guid guid)
		{
			this.exchIdMap.TryGetData(guid, out var recipients);
			if (recipients == null)
			{
				return null;
			}
			return recipients.FirstOrDefault();
		}

		public PSRecipient FindByUserPrincipalName(string upn)
		{
			// If the key is not found as an address, it is looked up again as a recipient name, so
			// a caller passing a name still gets a match.
			if (!this.upnMap.TryGetData(upn, out var recipients))
			{
				this.nameMap.TryGetData(upn, out recipients);
			}
			if (recipients == null)
			{
				return null;
			}
			return recipients.FirstOrDefault();
		}
	}
}
