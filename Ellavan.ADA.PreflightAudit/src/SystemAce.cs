/*
 * Describes one audit entry to apply: a principal, success and failure flags, an inheritance type,
 * and one or more access masks. The SACL handler merges each mask separately into matching ACEs,
 * so masks kept separate here can end up split between existing ACEs and one new ACE.
 */
using Ellavan.AuditCore;
using Ellavan.Common;
using Ellavan.Common.Security;
using Ellavan.Common.Services;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Security.AccessControl;

namespace Ellavan.ADA.PreflightAudit
{
    internal class SystemAce
    {
        private string principal;
        private AuditFlags auditFlags;
        private ActiveDirectorySecurityInheritance inheritanceType;
        /// <summary>
        /// The reference never changes; masks are added through AccessMasks, which returns this
        /// same collection.
        /// </summary>
        private readonly Collection<int> accessMasks = new Collection<int>();

        public SystemAce() { }
        /// <summary>
        /// Must be a SID in string form, because the handler passes it to the
        /// SecurityIdentifier(string) constructor.
        /// </summary>
        internal string Principal
        {
            get { return principal; }
            set { principal = value; }
        }

        internal AuditFlags AuditFlags
        {
            get { return auditFlags; }
            set { auditFlags = value; }
        }

        internal ActiveDirectorySecurityInheritance InheritanceType
        {
            get { return inheritanceType; }
            set { inheritanceType = value; }
        }

        internal Collection<int> AccessMasks
        {
            get { return accessMasks; }
        }
    }
}
