/*
 * Keeps principals that could not be resolved in a file database opened from the given path,
 * looked up through its NAME_UNIQUE index. Contains, ContainsById, Append and TryAppend are
 * synchronized on the instance, so TryAppend's check and append cannot interleave with another of
 * those calls. FindByIdentity and GetEnumerator do not take that lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services;
using Ellavan.Common.Services.FileSystem;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    public class UnmappedPrincipalsSnapshot : Snapshot<NotResolvedObject>, IUnmappedPrincipalsSnapshot, IDisposable
    {
        private readonly FileDatabase<NotResolvedObject> _ddSnapshot;

        public UnmappedPrincipalsSnapshot(string path)
        {
            this._ddSnapshot = NotResolvedObjectStorageFactory.Create(path);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool Contains(string identity)
        {
            return this._ddSnapshot.Schema.GetIndex(TableSchemaKeys.NAME_UNIQUE)
                                                    .ItemsCount(identity) > 0;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool ContainsById(Guid id)
        {
            // The Guid is looked up as text in the same name index, so it matches only an entry
            // indexed under that Guid's string form.
            return this._ddSnapshot.Schema.GetIndex(TableSchemaKeys.NAME_UNIQUE)
                                                    .ItemsCount(id.ToString()) > 0;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Append(NotResolvedObject item)
        {
            this._ddSnapshot.Append(item);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool TryAppend(NotResolvedObject item)
        {
            // Duplicates are detected by Name: an item whose Name is already present is not
            // stored, and false is returned.
            if (!this.Contains(item.Name))
            {
                this.Append(item);
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            this._ddSnapshot.Dispose();
        }

        public override NotResolvedObject FindByIdentity(string identity)
        {
            IDataMap<string, NotResolvedObject> index = this._ddSnapshot.Schema.GetIndex(TableSchemaKeys.NAME_UNIQUE);
            index.TryGetFirst(identity, out NotResolvedObject objectId);
            return objectId;
        }

        public override IEnumerator<NotResolvedObject> GetEnumerator()
        {
            return this._ddSnapshot.GetEnumerator();
        }
    }
}
