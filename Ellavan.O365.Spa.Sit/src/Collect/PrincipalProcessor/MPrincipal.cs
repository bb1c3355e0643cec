/*
 * Defines plain data holders for collected principals. MPrincipal is a mutable record of identity
 * fields with no validation. OnPremiseInfo hangs off it as an optional sub-record. MRelation is an
 * immutable parent-to-child pair of long ids, the same type as MPrincipal.Id.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor
{
    public class MPrincipal
    {
        private string name;
        private string displayName;
        /// <summary>
        /// Id is a numeric long, while AadId is a separate string; the two are not tied together
        /// here.
        /// </summary>
        private long id;
        private string aadId;
        private PrincipalType type;
        private WellKnownType wellKnownType;
        private string roleTemplateId;
        private bool isDynamicGroup;
        private bool isOffice365Group;
        /// <summary>
        /// Defaults to null and nothing in this class creates it, so check before reading Upn, Sid
        /// or DomainName.
        /// </summary>
        private OnPremiseInfo onPremiseInfo;
        private string email;

        public string Name { get => name; set => name = value; }
        public string DisplayName { get => displayName; set => displayName = value; }
        public long Id { get => id; set => id = value; }
        public string AadId { get => aadId; set => aadId = value; }
        public PrincipalType Type { get => type; set => type = value; }
        public WellKnownType WellKnownType { get => wellKnownType; set => wellKnownType = value; }
        public string RoleTemplateId { get => roleTemplateId; set => roleTemplateId = value; }
        public bool IsDynamicGroup { get => isDynamicGroup; set => isDynamicGroup = value; }
        public bool IsOffice365Group { get => isOffice365Group; set => isOffice365Group = value; }
        public OnPremiseInfo OnPremiseInfo { get => onPremiseInfo; set => onPremiseInfo = value; }
        public string Email { get => email; set => email = value; }
    }

    public class MRelation
    {
        /// <summary>
        /// Readonly and set only by the constructor, so changing a link means creating a new
        /// MRelation.
        /// </summary>
        private readonly long parent;
        private readonly long child;

        public MRelation(long parent, long child)
        {
            this.parent = parent;
            this.child = child;
        }

        public long Parent
        {
            get => parent;
        }

        public long Child
        {
            get => child;
        }
    }
    public class OnPremiseInfo
    {
        /// <summary>
        /// All three values default to null and accept any string.
        /// </summary>
        private string upn;
        private string sid;
        private string domainName;

        public string Upn { get => upn; set => upn = value; }
        public string Sid { get => sid; set => sid = value; }
        public string DomainName { get => domainName; set => domainName = value; }
    }
}
