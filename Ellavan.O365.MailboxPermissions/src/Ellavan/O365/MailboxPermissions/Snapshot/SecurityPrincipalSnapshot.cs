using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services.Database;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    /// <summary>
    /// Missing from the tree; written from ISecurityPrincipalSnapshot and ExchangeOnlineSnapshot:
    /// the security principals in the file database of SecurityPrincipalStorageFactory, looked up
    /// through its indexes; the two object ids are rewritten in place with FileDatabase.Update.
    /// </summary>
    public class SecurityPrincipalSnapshot : Snapshot<PSSecurityPrincipal>, ISecurityPrincipalSnapshot, IDisposable
    {
        private readonly FileDatabase<PSSecurityPrincipal> database;

        public SecurityPrincipalSnapshot(string path)
        {
            this.database = SecurityPrincipalStorageFactory.Create(path);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Append(PSSecurityPrincipal item)
        {
            this.database.Append(item);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool TryAppend(PSSecurityPrincipal item)
        {
            if (this.Contains(item.Identity))
            {
                return false;
            }
            this.Append(item);
            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateExternalByExchangeId(Guid externalId, Guid exchangeId)
        {
            this.database.Update(SecurityPrincipalStorageFactory.ExchangeObjectIdIndex, exchangeId.ToString(), externalId,
                (p, v) => p.ExternalDirectoryObjectId = v, SecurityPrincipalStorageFactory.ExternalDirectoryObjectIdIndex);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateExchangeByExternalId(Guid exchangeId, Guid externalId)
        {
            this.database.Update(SecurityPrincipalStorageFactory.ExternalDirectoryObjectIdIndex, externalId.ToString(), exchangeId,
                (p, v) => p.ExchangeObjectId = v, SecurityPrincipalStorageFactory.ExchangeObjectIdIndex);
        }

        public PSSecurityPrincipal FindBySecurityIdentifier(SecurityIdentifier sid)
        {
            this.TryFind(SecurityPrincipalStorageFactory.SidIndex, sid?.Value, out PSSecurityPrincipal res);
            return res;
        }

        /// <summary>
        /// The object id is looked for among the Exchange ids first, then among the directory ids.
        /// </summary>
        public bool FindByObjectId(Guid guid, out PSSecurityPrincipal res)
        {
            return this.TryFindByExchangeObjectId(guid, out res) || this.TryFindByExternalObjectId(guid, out res);
        }

        public bool TryFindByExchangeObjectId(Guid guid, out PSSecurityPrincipal res)
        {
            return this.TryFind(SecurityPrincipalStorageFactory.ExchangeObjectIdIndex, guid.ToString(), out res);
        }

        public bool TryFindByExternalObjectId(Guid guid, out PSSecurityPrincipal res)
        {
            return this.TryFind(SecurityPrincipalStorageFactory.ExternalDirectoryObjectIdIndex, guid.ToString(), out res);
        }

        public override PSSecurityPrincipal FindByIdentity(string identity)
        {
            this.TryFind(SecurityPrincipalStorageFactory.IdentityIndex, identity, out PSSecurityPrincipal res);
            return res;
        }

        public bool TryFindByUserFriendlyName(string userName, out PSSecurityPrincipal res)
        {
            return this.TryFind(SecurityPrincipalStorageFactory.UserFriendlyNameIndex, userName, out res);
        }

        public bool TryFindByUserPrincipalName(string userName, out PSSecurityPrincipal res)
        {
            return this.TryFind(SecurityPrincipalStorageFactory.UserPrincipalNameIndex, userName, out res);
        }

        public override bool Contains(string identity)
        {
            return identity != null && this.database.Schema.GetIndex(SecurityPrincipalStorageFactory.IdentityIndex).ItemsCount(identity) > 0;
        }

        public bool ContainsByExternalId(string id)
        {
            return id != null && this.database.Schema.GetIndex(SecurityPrincipalStorageFactory.ExternalDirectoryObjectIdIndex).ItemsCount(id) > 0;
        }

        public bool ContainsByExternalId(Guid id)
        {
            return this.ContainsByExternalId(id.ToString());
        }

        public bool ContainsByExchangeId(string id)
        {
            return id != null && this.database.Schema.GetIndex(SecurityPrincipalStorageFactory.ExchangeObjectIdIndex).ItemsCount(id) > 0;
        }

        public bool ContainsByExchangeId(Guid id)
        {
            return this.ContainsByExchangeId(id.ToString());
        }

        public bool ContainsSecurityIdentifier(SecurityIdentifier sid)
        {
            return sid != null && this.database.Schema.GetIndex(SecurityPrincipalStorageFactory.SidIndex).ItemsCount(sid.Value) > 0;
        }

        public override IEnumerator<PSSecurityPrincipal> GetEnumerator()
        {
            return this.database.GetEnumerator();
        }

        public void Dispose()
        {
            this.database.Dispose();
        }

        private bool TryFind(string index, string key, out PSSecurityPrincipal res)
        {
            res = null;
            return key != null && this.database.Schema.GetIndex(index).TryGetFirst(key, out res);
        }
    }
}
