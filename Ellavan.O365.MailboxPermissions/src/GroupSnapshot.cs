/*
 * Exposes a read-only set of groups kept at a storage path. Identity lookups go through a name map
 * opened once in the constructor. Enumeration opens its own collection reader from
 * GroupStorageFactory. Append throws, and Dispose releases the name map and sets it to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;

using ADA=Ellavan.ADA.ExchangeServer;


sealed class GroupSnapshot : Snapshot<ADA.PSGroup>, IDisposable
{
    public GroupSnapshot(string storagePath)
    {
        this.storagePath = storagePath;
        this.nameMap = GroupStorageFactory.GetNameMap(this.storagePath);
    }


    public override ADA.PSGroup FindByIdentity(string identity)
    {
        IEnumerable<ADA.PSGroup> relevantGroups;
        if (this.nameMap.TryGetData(identity, out relevantGroups))
        {
            // Only the first group stored under the identity is returned, and a found entry with
            // null data also gives null.
            return relevantGroups != null ? relevantGroups.FirstOrDefault() : null;
        }
        return null;
    }

    public override bool Contains(string identity)
    {
        return this.nameMap.ItemsCount(identity) > 0;
    }


    public override void Append(ADA.PSGroup item)
    {
        throw new NotSupportedException();
    }


    public void Dispose()
    {
        ((IDisposable)this.nameMap)?.Dispose();
        this.nameMap = null;
    }


    public override IEnumerator<ADA.PSGroup> GetEnumerator()
    {
        // The enumerator gets a factory rather than a reader, so it can open its own reader on the
        // same storage path.
        return new ReaderEnumerator<ADA.PSGroup>(this.Create);
    }


    private ICollectionReader<ADA.PSGroup> Create()
    {
        return GroupStorageFactory.CreateCollectionReader(this.storagePath);
    }

    private readonly string storagePath;
    private IDataMap<string, ADA.PSGroup> nameMap;
}
