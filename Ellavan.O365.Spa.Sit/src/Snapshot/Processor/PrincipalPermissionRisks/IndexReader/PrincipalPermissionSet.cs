/*
 * Holds one principal together with the permissions it has on an object, and compares by value, so
 * the containing sets can match lists of these entries with SequenceEqual.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexReader
{
    class PrincipalPermissionSet
    {
        readonly Principal    _principal;
        readonly Permissions _permissions;

        public PrincipalPermissionSet(Principal principal, Permissions permissions)
        {
            _principal   = principal;
            _permissions = permissions;
        }

        public Principal Principal =>  _principal;

        public Permissions Permissions => _permissions;

        public override bool Equals(object obj)
        {
            var other = obj as PrincipalPermissionSet;

            return other != null &&
                   EqualityComparer<Principal>.Default.Equals(Principal, other.Principal) &&
                   Permissions == other.Permissions;
        }

        public override int GetHashCode()
        {
            var hashCode = 2064513748;
            // The result is (seed + principal hash) × -1521134295 + permissions hash; a null
            // principal contributes 0 through the default comparer.
            hashCode = (hashCode + EqualityComparer<Principal>.Default.GetHashCode(Principal)) * -1521134295;
            hashCode = hashCode + Permissions.GetHashCode();
            return hashCode;
        }
    }
}
