using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.MsGraph;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    /// <summary>
    /// Missing from the tree; written from its caller (MailFolderSnapshot.GetEnumerator): reads the
    /// stored mail folders in order and joins each to its mailbox, as MailFolderSnapshot.FindByIdentity
    /// does.
    /// </summary>
    public class MailFolderReader : IEnumerator<MailFolder>
    {
        private readonly string snapshotPath;

        private readonly IMailboxSnapshot mailboxSnapshot;

        private ICollectionReader<MailboxFolder> reader;

        public MailFolderReader(string snapshotPath, IMailboxSnapshot mailboxSnapshot)
        {
            this.snapshotPath = snapshotPath;
            this.mailboxSnapshot = mailboxSnapshot;
        }

        public MailFolder Current { get; private set; }

        object IEnumerator.Current => this.Current;

        public bool MoveNext()
        {
            if (this.reader == null)
            {
                this.reader = MailFolderStorageFactory.CreateCollectionReader(this.snapshotPath);
            }
            if (this.reader.EndOfStorage)
            {
                this.Current = null;
                return false;
            }
            MailboxFolder folder = this.reader.ReadItem();
            this.Current = new MailFolder(folder, this.mailboxSnapshot.FindByObjectId(folder.MailboxGuid), folder.DisplayName, folder.DisplayName);
            return true;
        }

        public void Reset()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            this.reader?.Dispose();
            this.reader = null;
        }
    }
}
