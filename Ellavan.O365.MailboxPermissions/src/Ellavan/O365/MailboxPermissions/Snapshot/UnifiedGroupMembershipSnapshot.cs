/*
 * Stores Office365Group records in a file database opened from the given path and answers lookups
 * through its OBJECT_ID index. Lookups key that index with the Guid's default string form, so they
 * only match records indexed under that same text. Dispose closes the database and clears the
 * field; after that, any call other than Dispose fails on the null field.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services;
using Ellavan.Common.Services.FileSystem;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.O365.AzureAd.MsGraph;
using Ellavan.O365.AzureAd.MsGraph.Storage;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    public class UnifiedGroupMembershipSnapshot : Snapshot<Office365Group>, IUnifiedGroupMembershipSnapshot, IDisposable
    {
        private FileDatabase<Office365Group> _db;

        public UnifiedGroupMembershipSnapshot(string path)
        {
            this._db = Office365GroupStorageFactory.Create(path);
        }

        public bool FindByIdentity(Guid identity, out Office365Group group)
        {
            IDataMap<string, Office365Group> index = this._db.Schema.GetIndex(TableSchemaKeys.OBJECT_ID);
            return index.TryGetFirst(identity.ToString(), out group);
        }

        /// <summary>
        /// Counts the entries under the key instead of fetching one; any count above zero means the
        /// group is present.
        /// </summary>
        public bool Contains(Guid identity)
        {
            return this._db.Schema.GetIndex(TableSchemaKeys.OBJECT_ID).ItemsCount(identity.ToString()) > 0;
        }

        public override void Append(Office365Group item)
        {
            this._db.Append(item);
        }

        public void Dispose()
        {
            this._db?.Dispose();
            this._db = null;
        }

        public override IEnumerator<Office365Group> GetEnumerator()
        {
            return this._db.GetEnumerator();
        }
    }
}
