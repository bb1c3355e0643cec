/*
 * Compares ACLs by value. Two are equal when AclType, Inherited and the entry count match and each
 * entry of y is found among x's entries by subject and permission object. Entry order does not
 * matter, for Equals or for the hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Common.SitLib.Upload.DataBase;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
	/// <summary>
	/// Defines methods to support the comparison of <see cref="Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityValue2" /> objects for equality.
	/// </summary>
	public class AclComparer : IEqualityComparer<Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityValue2>
	{
		private static readonly AceEqualityComparer aceEqualityComparer = new AceEqualityComparer();
		private static readonly IComparer<Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry> aceComparer = new AceComparer();

		public bool Equals(Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityValue2 x, Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityValue2 y)
		{
			if (x.AclType != y.AclType || x.Inherited != y.Inherited)
			{
				return false;
			}
			if (x.SecurityEntries.Count != y.SecurityEntries.Count)
			{
				return false;
			}

			// Sorting a copy leaves x's collection untouched. BinarySearch is only correct on a
			// list sorted with the same comparer it searches with, so both calls use aceComparer.
			var xtemp = new List<Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry>(x.SecurityEntries);
			xtemp.Sort(aceComparer);


			// Entries are matched by subject and permission object alone, through AceComparer, so
			// other entry members never affect the result.
			foreach (Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry item in y.SecurityEntries)
			{
				if (xtemp.BinarySearch(item, aceComparer) < 0)
				{
					return false;
				}
			}
			return true;
		}

		public int GetHashCode(Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityValue2 obj)
		{
			// XOR does not depend on the order of its terms, so the hash ignores entry order just
			// as Equals does.
			int result = obj.AclType.GetHashCode() ^ obj.Inherited.GetHashCode();

			var temp = new List<Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry>(obj.SecurityEntries);
			temp.Sort(aceComparer);

			foreach (Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry item in temp)
			{
				result ^= aceEqualityComparer.GetHashCode(item);
			}
			return result;
		}
	}
}
