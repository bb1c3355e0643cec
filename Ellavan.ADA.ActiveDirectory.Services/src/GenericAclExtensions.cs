/*
 * Extension methods over ACLs that collect the distinct SIDs of an ACL's entries, group entries by
 * SID, and append one ACL's entries to a RawAcl. Both reading methods cast every entry to
 * KnownAce, so an ACL holding any other kind of ACE throws when its SecurityIdentifier is read.
 */
namespace Ellavan.ADA.ActiveDirectory.Services
{
    using System.Collections.Generic;
    using System.Security.AccessControl;
    using System.Security.Principal;

    public static class GenericAclExtensions
    {
        public static ICollection<SecurityIdentifier> UniqueSids(this GenericAcl acl)
        {
            var result = new HashSet<SecurityIdentifier>();
            var en = acl.GetEnumerator();
            while (en.MoveNext())
            {
                var sid = (en.Current as KnownAce).SecurityIdentifier;
                if (!result.Contains(sid))
                {
                    result.Add(sid);
                }
            }
            return result;
        }

        public static IDictionary<SecurityIdentifier, IEnumerable<GenericAce>> ToDictionary(this GenericAcl acl)
        {
            var result = new Dictionary<SecurityIdentifier, IEnumerable<GenericAce>>();
            var en = acl.GetEnumerator();
            while (en.MoveNext())
            {
                var value = en.Current;
                var sid = (value as KnownAce).SecurityIdentifier;
                IEnumerable<GenericAce> enumerable;
                // ACEs are grouped in ACL order: the first one for a SID creates a Collection, and
                // later ACEs for that SID are added to it through ICollection.
                if (result.TryGetValue(sid, out enumerable))
                {
                    var col = enumerable as ICollection<GenericAce>;
                    if (col != null)
                    {
                        col.Add(value);
                    }
                }
                else
                {
                    result.Add(sid, new System.Collections.ObjectModel.Collection<GenericAce> { value });
                }
            }
            return result;
        }

        public static void Append(this RawAcl acl, GenericAcl other)
        {
            var en = other.GetEnumerator();
            while (en.MoveNext())
            {
                var value = en.Current;
                // Inserting at acl.Count, which is read again on each pass, keeps the other ACL's
                // entries in their order after the existing ones.
                acl.InsertAce(acl.Count, value);
            }
        }
    } // end of Ellavan.ADA.ActiveDirectory.Services
}
