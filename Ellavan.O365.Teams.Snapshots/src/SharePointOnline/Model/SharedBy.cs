/*
 * Records which principal shared a document, and compares such records by the document and
 * principal object ids.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline.Model
{
    public class SharedBy : IEqualityComparer<SharedBy>
    {
        private readonly Document _document;
        private readonly Principal _principal;

        public SharedBy(Document document, Principal principal)
        {
            _document = document;
            _principal = principal;
        }

        public Document Document => _document;

        public Principal Principal => _principal;

        public bool Equals(SharedBy x, SharedBy y)
        {
            // Reads only its arguments, so any instance can act as the comparer; a null document
            // or principal throws.
            return x.Document.ObjectId == y.Document.ObjectId && x.Principal.ObjectId == y.Principal.ObjectId;
        }

        public int GetHashCode(SharedBy obj)
        {
            // XOR of both id hashes, consistent with the equality above.
            return obj.Document.ObjectId.GetHashCode() ^ obj.Principal.ObjectId.GetHashCode();
        }
    }
}
