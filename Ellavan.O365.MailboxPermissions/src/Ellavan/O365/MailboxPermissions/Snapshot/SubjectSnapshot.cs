using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ellavan.Auditing.Services.Database;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    /// <summary>
    /// Missing from the tree; written from ISubjectSnapshot and ExchangeOnlineSnapshot: the group
    /// subjects in the file database of GroupSubjectStorageFactory, looked up through its indexes.
    /// </summary>
    public class SubjectSnapshot : Snapshot<Subject>, ISubjectSnapshot, IDisposable
    {
        private readonly FileDatabase<Subject> database;

        public SubjectSnapshot(string path)
        {
            this.database = GroupSubjectStorageFactory.Create(path);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Append(Subject item)
        {
            this.database.Append(item);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool TryAppend(Subject item)
        {
            if (this.Contains(item.Name))
            {
                return false;
            }
            this.Append(item);
            return true;
        }

        public override bool Contains(string identity)
        {
            return this.database.Schema.GetIndex(GroupSubjectStorageFactory.IdentityIndex).ItemsCount(identity) > 0;
        }

        public override Subject FindByIdentity(string identity)
        {
            this.TryGetFirst(GroupSubjectStorageFactory.IdentityIndex, identity, out Subject subject);
            return subject;
        }

        public bool TryGetFirstBySid(string sid, out Subject subj)
        {
            return this.TryGetFirst(GroupSubjectStorageFactory.SidIndex, sid, out subj);
        }

        public bool TryGetFirstByExchangeObjectId(Guid guid, out Subject subj)
        {
            return this.TryGetFirst(GroupSubjectStorageFactory.ExchangeObjectIdIndex, guid.ToString(), out subj);
        }

        public bool TryGetFirstByUserFriendlyName(string userName, out Subject res)
        {
            return this.TryGetFirst(GroupSubjectStorageFactory.UserFriendlyNameIndex, userName, out res);
        }

        public bool TryGetFirstByUserPrincipalName(string userName, out Subject res)
        {
            return this.TryGetFirst(GroupSubjectStorageFactory.UserPrincipalNameIndex, userName, out res);
        }

        public override IEnumerator<Subject> GetEnumerator()
        {
            return this.database.GetEnumerator();
        }

        public void Dispose()
        {
            this.database.Dispose();
        }

        private bool TryGetFirst(string index, string key, out Subject subject)
        {
            subject = null;
            return key != null && this.database.Schema.GetIndex(index).TryGetFirst(key, out subject);
        }
    }
}
