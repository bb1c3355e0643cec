/*
 * Streams the mailboxes stored at a path and pairs each one with every permission the matcher
 * finds for its identity. The constructor opens a collection reader and Reset replaces it with a
 * new one. Dispose releases the reader and sets the field to null, so the enumerator holds no
 * reader after that.
 */
using System.Collections.Generic;

using Ellavan.Common.Services.IO;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;

using ADA = Ellavan.ADA.ExchangeServer;

sealed class MailboxEnumerator : IEnumerator<Mailbox>
{
    public MailboxEnumerator(string storagePath, IRecipientPermissionsSnapshot permissionsMatcher)
    {
        this.storagePath = storagePath;
        this.collectionReader = MailboxStorageFactory.CreateCollectionReader(storagePath);
        this.permissionsMatcher = permissionsMatcher;
    }


    public void Dispose()
    {
        ((System.IDisposable)this.collectionReader)?.Dispose();
        this.collectionReader = null;
    }

    public bool MoveNext()
    {
        // The body always returns, so this loop runs at most once per call and works as an if.
        while (!this.collectionReader.EndOfStorage)
        {
            var mailbox = this.collectionReader.ReadItem();
            this.SetCurrent(new Mailbox(mailbox, this.permissionsMatcher.FindAllByIdentity(mailbox.Identity)));
            return true;
        }
        // Once storage is exhausted, Current is null to match the false return.
        this.SetCurrent(null);
        return false;
    }

    public void Reset()
    {
        ((System.IDisposable)this.collectionReader).Dispose();
        // The old reader is disposed and a new one starts again from the storage path; Current
        // keeps its last value until MoveNext runs.
        this.collectionReader = MailboxStorageFactory.CreateCollectionReader(this.storagePath);
    }


    public Mailbox Current
    {
        get
        {
            return this.current;
        }
    }

    private void SetCurrent(Mailbox mailbox)
    {
        this.current = mailbox;
    }

    System.Object System.Collections.IEnumerator.Current
    {
        get
        {
            return this.Current;
        }
    }


    private string storagePath;
    private ICollectionReader<ADA.PSMailbox> collectionReader;

    private IRecipientPermissionsSnapshot permissionsMatcher;

    private Mailbox current;
}
