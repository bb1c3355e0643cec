/*
 * Orders security entries by SubjectId and breaks ties by PermissionObjectId. AclComparer relies
 * on this order for its binary search.
 */
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
    public class AceComparer : IComparer<IConfRepSecurityEntry>
    {
        public int Compare( IConfRepSecurityEntry x, IConfRepSecurityEntry y )
        {
            int i = x.SubjectId.CompareTo( y.SubjectId );

            if( i == 0 )
                return x.PermissionObjectId.CompareTo( y.PermissionObjectId );
            return i;
        }
    }
}
