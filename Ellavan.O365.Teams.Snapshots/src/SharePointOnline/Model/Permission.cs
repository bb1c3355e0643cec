/*
 * Immutable record that a principal holds a permission on a document, with a numeric code kept
 * exactly as given; the debugger shows the document and principal names.
 */
using System;
using System.Diagnostics;

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline.Model
{
    [DebuggerDisplay("D:{Document.Name} - P:{Principal.Name}")]
    public class Permission : TeamsObject
    {
        private readonly Document _document;
        private readonly Principal _principal;
        private readonly long _code;

        public Permission(Guid objectId, Document document, Principal principal, long code) : base(objectId)
        {
            _document = document;
            _principal = principal;
            _code = code;
        }

        public Document Document => _document;

        public Principal Principal => _principal;

        public long Code => _code;
    }
}
