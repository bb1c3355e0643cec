/*
 * Compares ACL values by ACL type, inheritance flag and set of entries, ignoring the order of the
 * entries. A dictionary built with this comparer therefore treats two ACLs that differ only in
 * entry order as the same key. Entries are ordered and hashed by the ACE comparers held in the
 * static fields.
 */
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer.Common;

namespace Ellavan.Spa.Common.Sit.Upload.Importer.Farm
{
	internal class AclComparer : IEqualityComparer<IConfRepSecurityValue2>
	{
		private static AceEqualityComparer aceEqualityComparer = new AceEqualityComparer();

		private static AceComparer aceComparer = new AceComparer();

		public bool Equals(IConfRepSecurityValue2 x, IConfRepSecurityValue2 y)
		{
			// These cheap checks run first, so a mismatch in type, inheritance or entry count
			// settles inequality without sorting anything.
			if (x.AclType != y.AclType || x.Inherited != y.Inherited || x.SecurityEntries.Count != y.SecurityEntries.Count)
			{
				return false;
			}
			// Sorting a copy of x's entries lets each of y's entries be found by binary search
			// with the same comparer, and x itself is left unchanged.
			List<IConfRepSecurityEntry> list = new List<IConfRepSecurityEntry>(x.SecurityEntries);
			list.Sort(aceComparer);
			foreach (IConfRepSecurityEntry entry in y.SecurityEntries)
			{
				if (list.BinarySearch(entry, aceComparer) >= 0)
				{
					continue;
				}
				return false;
			}
			return true;
		}

		public int GetHashCode(IConfRepSecurityValue2 x)
		{
			int aclType = x.AclType;
			bool inherited = x.Inherited;
			int hash = aclType.GetHashCode() ^ inherited.GetHashCode();
			List<IConfRepSecurityEntry> entries = new List<IConfRepSecurityEntry>(x.SecurityEntries);
			// XOR gives the same result in any order, so the same entries, say [A,B] or [B,A],
			// produce the same hash.
			entries.Sort(aceComparer);
			foreach (IConfRepSecurityEntry entry in entries)
			{
				hash ^= aceEqualityComparer.GetHashCode(entry);
			}
			return hash;
		}
	}
}
