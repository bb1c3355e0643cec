/*
 * Treats two security entries as equal when both SubjectId and PermissionObjectId match and
 * ignores every other member. The hash XORs the two ids' hashes, so entries equal here always hash
 * alike.
 */
using System.Collections.Generic;

using Ellavan.Common.SitLib.Upload.DataBase;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
	public class AceEqualityComparer : IEqualityComparer<Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry>
	{
		public bool Equals(Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry x, Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry y)
		{
			if (x.SubjectId == y.SubjectId && x.PermissionObjectId == y.PermissionObjectId)
			{
				return true;
			}
			return false;
		}

		public int GetHashCode(Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry obj)
		{
			return obj.SubjectId.GetHashCode() ^ obj.PermissionObjectId.GetHashCode();
		}
	}
}
