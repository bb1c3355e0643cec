using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class SharePointGroup
    {
        public SharePointGroup()
        {
            // Members is get-only and set here, so it is never null. Callers add to it and cannot
            // replace it.
            Members = new Collection<Principal>();
        }

        public long Id { get; set; }
        
        public string LoginName { get; set; }
        
        public string Title { get; set; }
        
        public ICollection<Principal> Members { get; }
    }

    // This comparer is used to distinguish objects of SharePointGroup type for GroupMemebers and Level tables.
    // Id is OK as a hash because it is now specific to a certain site connection.
    internal class SharePointGroupEqualityComparer : IEqualityComparer<SharePointGroup>
    {
        public bool Equals(SharePointGroup x, SharePointGroup y)
        {
            // Two nulls count as equal and a null never equals a non-null, in line with
            // GetHashCode giving 0 for null.
            if( x == null && y == null )
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Only Id is compared. Groups with the same Id but a different LoginName, Title or
            // Members count as one, so deduplication keeps whichever group comes first.
            return x.Id == y.Id;
        }

        public int GetHashCode(SharePointGroup obj)
        {
            if( obj == null )
            {
                return 0;
            }

            return obj.Id.GetHashCode();
        }
    }
}
