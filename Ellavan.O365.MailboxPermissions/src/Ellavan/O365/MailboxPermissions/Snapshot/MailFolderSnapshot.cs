/*
 * Gives read access to mail folders stored in a snapshot file. A Guid-keyed map opened by
 * MailFolderStorageFactory answers Contains and FindByIdentity, while enumeration reads the file
 * again through MailFolderReader. Each found folder is rebuilt as a MailFolder joined to its
 * parent mailbox through the mailbox snapshot. Append throws, so this class cannot add folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.MsGraph;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
	public class MailFolderSnapshot : Snapshot<MailFolder>, IMailFolderSnapshot, IEnumerable<MailFolder>, IEnumerable, IDisposable
	{
		private readonly string snapshotPath;

		private readonly IDataMap<Guid, MailboxFolder> folderMap;

		private readonly IMailboxSnapshot mailboxSnapshot;

		public MailFolderSnapshot(string mailFolderSnapshotPath, IMailboxSnapshot mailboxSnapshot)
		{
			this.snapshotPath = mailFolderSnapshotPath;
			this.mailboxSnapshot = mailboxSnapshot;
			this.folderMap = MailFolderStorageFactory.GetGuidMap(mailFolderSnapshotPath);
		}

		public void Dispose()
		{
			this.folderMap.Dispose();
		}

		/// <summary>
		/// True when at least one folder is stored under the Guid; several folders under one key
		/// still give true.
		/// </summary>
		public bool Contains(Guid identity)
		{
			return this.folderMap.ItemsCount(identity) > 0;
		}

		public override void Append(MailFolder item)
		{
			throw new NotSupportedException();
		}

		public override IEnumerator<MailFolder> GetEnumerator()
		{
			return new MailFolderReader(this.snapshotPath, this.mailboxSnapshot);
		}

		/// <summary>
		/// Takes the first folder stored under the Guid, or returns null when the map has none.
		/// Path and name are both filled from the folder's DisplayName, and the parent is whatever
		/// FindByObjectId returns for the folder's MailboxGuid.
		/// </summary>
		public MailFolder FindByIdentity(Guid identity)
		{
			IEnumerable<MailboxFolder> enumerable;
			this.folderMap.TryGetData(identity, out enumerable);
			MailboxFolder mailboxFolder = (enumerable != null) ? enumerable.FirstOrDefault<MailboxFolder>() : null;
			if (mailboxFolder != null)
			{
				return new MailFolder(mailboxFolder, this.mailboxSnapshot.FindByObjectId(mailboxFolder.MailboxGuid), mailboxFolder.DisplayName, mailboxFolder.DisplayName);
			}
			return null;
		}
	}
}
