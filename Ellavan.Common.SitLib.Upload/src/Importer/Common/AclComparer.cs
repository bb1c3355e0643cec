/*
 * Compares two ACL values by type, inherited flag and entries, treating the entries as unordered.
 * Entries are ordered with AceComparer and hashed with AceEqualityComparer.
 */
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
    public class AclComparer : IEqualityComparer<IConfRepSecurityValue2>
    {
        private static readonly AceEqualityComparer _aceEqualityComparer = new AceEqualityComparer();
        private static readonly AceComparer _aceComparer = new AceComparer();

        public bool Equals( IConfRepSecurityValue2 x, IConfRepSecurityValue2 y )
        {
            if( x.AclType != y.AclType )
                return false;

            if( x.Inherited != y.Inherited )
                return false;

            // The cheap checks run first, so the sort is skipped when the counts already differ.
            if( x.SecurityEntries.Count != y.SecurityEntries.Count )
                return false;

            // A sorted copy of x's entries lets BinarySearch find each of y's entries in O(log n)
            // time. x's own collection is not reordered.
            var list = new List<IConfRepSecurityEntry>( x.SecurityEntries );
            list.Sort( _aceComparer );

            foreach( var entry in y.SecurityEntries )
            {
                if( list.BinarySearch( entry, _aceComparer ) < 0 )
                    return false;
            }

            return true;
        }

        public int GetHashCode( IConfRepSecurityValue2 obj )
        {
            var hash = obj.AclType.GetHashCode() ^ obj.Inherited.GetHashCode();

            var list = new List<IConfRepSecurityEntry>( obj.SecurityEntries );
            list.Sort( _aceComparer );

            foreach( var entry in list )
            {
                // XOR does not depend on order, so the same entries given in any order produce the
                // same hash.
                hash ^= _aceEqualityComparer.GetHashCode( entry );
            }

            return hash;
        }

    }
}
