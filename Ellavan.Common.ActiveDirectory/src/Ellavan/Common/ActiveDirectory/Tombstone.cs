/*
 * Recognizes distinguished names of deleted objects by their markers, splits such names into
 * object name and GUID, and follows a chain of deleted parents back to a live one. IsInTombstone
 * is the gate: both split methods throw unless it returns true, and GetLastKnownParent loops while
 * it stays true. For each deleted parent, that loop queries the directory through a searcher the
 * caller supplies.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;

namespace Ellavan.Common.ActiveDirectory
{
    public static class Tombstone
    {
        public const string DeletedObjectsElement = "CN=Deleted Objects";
        // The same separator as an unescaped line feed, and with the backslash left before it.
        private static readonly string GuidFormat = "\\\nDEL:";
        private static readonly string DnFormat = "\nDEL:";

        /// <summary>
        /// Matches are case-insensitive and must start after index 0, so a name that begins with a
        /// marker does not count; a null name throws.
        /// </summary>
        public static bool IsInTombstone(string distinguishedName)
        {
            if (distinguishedName.IndexOf(DistinguishedName.TombstoneElement, StringComparison.OrdinalIgnoreCase) > 0
                || distinguishedName.IndexOf(DnFormat, StringComparison.OrdinalIgnoreCase) > 0
                || distinguishedName.IndexOf(GuidFormat, StringComparison.OrdinalIgnoreCase) > 0)
            {
                return true;
            }

            return distinguishedName.IndexOf(DeletedObjectsElement, StringComparison.OrdinalIgnoreCase) > 0;
        }

        public static Guid ObjectIdFromDistinguishedName(string distinguishedName)
        {
            if (IsInTombstone(distinguishedName) == false)
            {
                throw new ArgumentException("Object is not in AD tombstone", "distinguishedName");
            }

            var dn = new DistinguishedName(distinguishedName);
            // Name is split on the tombstone element with empty pieces dropped, and the last piece
            // must be GUID text or the Guid constructor throws.
            var objectId = new Guid(dn.Name.Split(new[] { DistinguishedName.TombstoneElement }, StringSplitOptions.RemoveEmptyEntries).Last());

            return objectId;
        }

        public static string ObjectNameFromDistinguishedName(string distinguishedName)
        {
            if (IsInTombstone(distinguishedName) == false)
            {
                throw new ArgumentException("Object is not in AD tombstone", "distinguishedName");
            }

            var dn = new DistinguishedName(distinguishedName);
            // Takes the first piece: for a Name made of X, then the element, then GUID text, the
            // result is X.
            var objectName = dn.Name.Split(new[] { DistinguishedName.TombstoneElement }, StringSplitOptions.RemoveEmptyEntries).First();

            return objectName;
        }

        /// <summary>
        /// Sets SearchRoot, TombstoneSearch, Attributes, SearchScope and Filter on the passed
        /// searcher and leaves them set. A live DN is returned unchanged.
        /// </summary>
        public static string GetLastKnownParent(string lastKnownParent, LdapDirectorySearcher seacher)
        {
            ArgumentValidation.ValidateNotNullOrEmpty(lastKnownParent, "lastKnownParent");
            ArgumentValidation.ValidateNotNull(seacher, "seacher");

            if (IsInTombstone(lastKnownParent) == false)
            {
                return lastKnownParent;
            }

            var parentDns = new List<string>();
            // Each pass records the deleted parent's name, finds that parent by GUID one level
            // below its own parent, and reads its lastKnownParent for the next check.
            while (IsInTombstone(lastKnownParent))
            {
                var parentDn = new DistinguishedName(lastKnownParent).Parent;
                var parentDomainServer = ObjectNameFromDistinguishedName(lastKnownParent);
                var parentObjectId = ObjectIdFromDistinguishedName(lastKnownParent);

                parentDns.Add(parentDomainServer);

                seacher.SearchRoot = parentDn.FullName;
                seacher.TombstoneSearch = true;
                seacher.Attributes = new[] { LdapSchemaAttribute.LastKnownParent };
                seacher.SearchScope = SearchScope.OneLevel;
                seacher.Filter = "(&" + DirectorySearcherHelper.CreateGuidFilter(parentObjectId) + "(objectClass=*))";

                // First throws if the search returns no entry.
                lastKnownParent = seacher
                    .SearchDirectory()
                    .Entries
                    .OfType<SearchResultEntry>()
                    .First()
                    .Attributes[LdapSchemaAttribute.LastKnownParent][0]
                    .ToString();
            }

            // The live DN comes last: names A and B followed by live DN D are joined as A, B, D,
            // in that order, with CommaDelimiter.Comma between them.
            parentDns.Add(lastKnownParent);
            return string.Join(CommaDelimiter.Comma, parentDns.ToArray());
        }
    }
}
