/*
 * Two security entries count as equal when both SubjectId and PermissionObjectId match, and all
 * other fields are ignored. The hash XORs the hashes of those two ids, which matches this
 * definition of equality.
 */
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
    public class AceEqualityComparer : IEqualityComparer<IConfRepSecurityEntry>
    {
        public bool Equals( IConfRepSecurityEntry x, IConfRepSecurityEntry y )
        {
            return x.SubjectId == y.SubjectId
                   && x.PermissionObjectId == y.PermissionObjectId;
        }

        public int GetHashCode( IConfRepSecurityEntry obj )
        {
            return obj.SubjectId.GetHashCode() ^ obj.PermissionObjectId.GetHashCode();
        }
    }
}
