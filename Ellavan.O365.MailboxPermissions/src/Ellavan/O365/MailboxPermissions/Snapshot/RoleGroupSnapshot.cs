/*
 * Keeps role groups in a collection at a path, plus two lookup maps keyed by Exchange object id
 * and by name. Append creates a transactional writer on first call, writes the item and adds it to
 * both maps. Lookups by Guid or by name return the first matching group or null. Dispose closes
 * the maps and then commits the writer, so writes become durable only at disposal. Enumeration
 * opens a collection reader from the path.
 */
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
	public class RoleGroupSnapshot : Snapshot<PSRoleGroup>, IDisposable
	{
		private string collectionPath;

		private SnapshotDataMap<Guid, PSRoleGroup> idMap;

		private SnapshotDataMap<string, PSRoleGroup> nameMap;

		private ITransactionalWriter<PSRoleGroup> writer;

		public RoleGroupSnapshot(string path)
		{
			this.collectionPath = path;
			this.idMap = new SnapshotDataMap<Guid, PSRoleGroup>(RoleGroupStorageFactory.GetExchangeIdMap(path));
			this.nameMap = new SnapshotDataMap<string, PSRoleGroup>(RoleGroupStorageFactory.GetNameMap(path));
		}

		public bool Contains(Guid identity)
		{
			return this.idMap.ItemsCount(identity) > 0;
		}

		public override bool Contains(string identity)
		{
			return this.nameMap.ItemsCount(identity) > 0;
		}

		public void Dispose()
		{
			this.idMap.Dispose();
			this.nameMap.Dispose();
			// The writer is null if Append was never called, so the null-conditional calls skip
			// the commit.
			this.writer?.Commit();
			this.writer?.Dispose();
		}

		public PSRoleGroup FindByIdentity(Guid identity)
		{
			this.idMap.TryGetData(identity, out var recipients);
			if (recipients == null)
			{
				return null;
			}
			return recipients.FirstOrDefault();
		}

		public override void Append(PSRoleGroup item)
		{
			if (writer == null)
			{
				writer = new RoleGroupStorageFactory().CreateWriter(collectionPath);
			}
			this.writer.Append(item);
			this.idMap.Add(item.ExchangeObjectId, item);
			this.nameMap.Add(item.Name, item);
		}

		public override PSRoleGroup FindByIdentity(string identity)
		{
			this.nameMap.TryGetData(identity, out var recipients);
			if (recipients == null)
			{
				return null;
			}
			return recipients.FirstOrDefault();
		}

		public override IEnumerator<PSRoleGroup> GetEnumerator()
		{
			return new ReaderEnumerator<PSRoleGroup>(() => RoleGroupStorageFactory.CreateCollectionReader(this.collectionPath));
		}
	}
}
