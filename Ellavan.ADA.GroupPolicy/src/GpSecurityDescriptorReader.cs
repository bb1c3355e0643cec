/*
 * Turns the old and new security descriptor strings of a change into per-trustee permission
 * summaries. Read parses each string and passes it to GetAll, which groups the known ACEs by
 * security identifier and classifies each group with GetPermissionAccess and its rights
 * predicates. NewAcl and OldAcl stay null until Read has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy
{
    internal class GpSecurityDescriptorReader : IGpSecurityDescriptorReader
    {
        private IEnumerable<GpAceAccess> newAcl;
        private IEnumerable<GpAceAccess> oldAcl;

        public IEnumerable<GpAceAccess> NewAcl
        {
            get { return newAcl; }
            private set { newAcl = value; }
        }

        public IEnumerable<GpAceAccess> OldAcl
        {
            get { return oldAcl; }
            private set { oldAcl = value; }
        }

        public void Read(ADChangeDetails change)
        {
            // Both values are parsed as SDDL text, and an unparsable string throws. NewAcl is set
            // first, so a failure on the old value leaves NewAcl already replaced.
            var sdDacl = new RawSecurityDescriptor(change.strNewValOrigin);
            NewAcl = GetAll(sdDacl);
            var oldSecurityDescriptor = new RawSecurityDescriptor(change.strOldVal_Full);
            OldAcl = GetAll(oldSecurityDescriptor);
        }

        private IEnumerable<GpAceAccess> GetAll(RawSecurityDescriptor sd)
        {
            var entries = new List<GpAceAccess>();
            // OfType drops any ACE that is not a KnownAce. GroupBy yields one GpAceAccess per
            // trustee, in order of first appearance.
            foreach (var ace in sd.DiscretionaryAcl.OfType<KnownAce>().GroupBy(x => x.SecurityIdentifier))
            {
                var identifier = ace.Key;
                var access = GetPermissionAccess(ace);
                var aceAccess = new GpAceAccess { Identifier = identifier, Access = access, Acies = GetAcies(ace) };
                entries.Add(aceAccess);
            }

            return entries;
        }


        private IEnumerable<KnownAce> GetAcies(IEnumerable<KnownAce> aces)
        {
            // Duplicates are removed with the shared static aceComparer.
            return aces.Distinct(aceComparer);
        }

        private GpPermissionAccess GetPermissionAccess(IGrouping<SecurityIdentifier, KnownAce> aces)
        {
            // The checks run from strongest to weakest, and the first match wins. Any deny entry
            // forces Custom. Apply rights may come from a different ACE of the same trustee than
            // the full-control or read rights.
            if (GroupPolicyAllowAce(aces))
                return GpPermissionAccess.Custom;
            // Only a single ACE holding all nine rights counts; rights spread across several ACEs
            // do not.
            if (aces.Any(ace => new[]
                    {
                        AccessTypes.ReadControl, AccessTypes.List, AccessTypes.ReadProp, AccessTypes.WriteProp,
                        AccessTypes.CreateChild, AccessTypes.DeleteChild, AccessTypes.WriteDacl,
                        AccessTypes.WriteOwner, AccessTypes.Delete
                    }.All(x => Has(ace.AccessMask, x))))
                return GpPermissionAccess.EditDeleteModifySecurity;
            if (aces.Any(GoupPolicyFullControlAce) && aces.Any(HasApplyGroupPoliciesRights))
                return GpPermissionAccess.EditDeleteModifyApplyGroupPolicy;
            if (aces.Any(GoupPolicyFullControlAce))
                return GpPermissionAccess.EditDeleteModify;
            if (aces.Any(GroupPolicyReadOnlyAce) && aces.Any(HasApplyGroupPoliciesRights))
                return GpPermissionAccess.ReadApplyGroupPolicy;
            if (aces.Any(GroupPolicyReadOnlyAce))
                return GpPermissionAccess.Read;
            // A group that matches none of the shapes falls back to Custom.
            return GpPermissionAccess.Custom;
        }

        private bool GoupPolicyFullControlAce(KnownAce ace)
        {
            // This requires all six edit rights and excludes WriteDacl, WriteOwner and Delete, so
            // it never matches an ACE that passed the nine-right check.
            return new[]
                {
                    AccessTypes.ReadControl, AccessTypes.List, AccessTypes.ReadProp, AccessTypes.WriteProp,
                    AccessTypes.CreateChild, AccessTypes.DeleteChild
                }.All(x => Has(ace.AccessMask, x)) &&
                new[] { AccessTypes.WriteDacl, AccessTypes.WriteOwner, AccessTypes.Delete }.All(x => !Has(ace.AccessMask, x));
        }

        private bool HasApplyGroupPoliciesRights(KnownAce ace)
        {
            // ExtendedRights is bit 256; without it the object type is never inspected.
            if (!new[] { AccessTypes.ExtendedRights }.All(x => Has(ace.AccessMask, x)))
                return false;
            var objectAce = ace as ObjectAce;
            if (objectAce == null)
                return false;
            // The object type is compared with applyGroupPoliciesGuid when either type-present
            // flag is set.
            if ((objectAce.ObjectAceFlags & ObjectAceFlags.ObjectAceTypePresent) ==
                ObjectAceFlags.ObjectAceTypePresent ||
                (objectAce.ObjectAceFlags & ObjectAceFlags.InheritedObjectAceTypePresent) ==
                ObjectAceFlags.InheritedObjectAceTypePresent)
                return objectAce.ObjectAceType.Equals(applyGroupPoliciesGuid);
            return false;
        }

        private bool GroupPolicyReadOnlyAce(KnownAce ace)
        {
            var readOnlyRights = new[] { AccessTypes.ReadControl, AccessTypes.List, AccessTypes.ReadProp };
            var forbidRights = new[]
                {AccessTypes.WriteProp, AccessTypes.CreateChild, AccessTypes.DeleteChild, AccessTypes.WriteDacl, AccessTypes.WriteOwner, AccessTypes.Delete, };

            // Example: mask 131092 is ReadControl 131072 plus List 4 plus ReadProp 16, so it
            // counts as read-only; adding WriteProp 32 makes it fail.
            return readOnlyRights.All(x => Has(ace.AccessMask, x)) &&
                   forbidRights.All(x => !Has(ace.AccessMask, x));
        }

        private bool GroupPolicyAllowAce(IGrouping<SecurityIdentifier, KnownAce> group)
        {
            // True when the trustee has any AccessDenied or AccessDeniedObject entry.
            return group.Any(ace => ace.AceType == AceType.AccessDenied || ace.AceType == AceType.AccessDeniedObject);
        }

        private bool Has(int c, AccessTypes e)
        {
            // True when any bit of e is set in c; each AccessTypes member is a single bit, so this
            // tests that one right.
            return (c & (int)e) != 0;
        }

        [Flags]
        internal enum AccessTypes
        {
            ReadControl = 131072,
            List = 4,
            ReadProp = 16,
            WriteProp = 32,
            CreateChild = 1,
            DeleteChild = 2,
            WriteDacl = 262144,
            WriteOwner = 524288,
            Delete = 65536,
            ExtendedRights = 256,
        }

        #region Static Fields

        private static readonly Guid applyGroupPoliciesGuid = new Guid("edacfd8f-ffb3-11d1-b41d-00a0c968f939");
        private static readonly KnownAceEqualityComparer aceComparer = new KnownAceEqualityComparer();

        #endregion
    }

    /// <summary>
    /// Summaries are equal when their identifiers match, regardless of Access or Acies, and the
    /// hash uses the same identifier.
    /// </summary>
    internal class GpSecurityIdentifierEqualityComparer : IEqualityComparer<GpAceAccess>
    {
        #region IEqualityComparer Members

        public bool Equals(GpAceAccess x, GpAceAccess y)
        {
            return x.Identifier.Equals(y.Identifier);
        }

        public int GetHashCode(GpAceAccess x)
        {
            return x.Identifier.GetHashCode();
        }

        #endregion
    }
}
