/*
 * Orders security entries by SubjectId, then by PermissionObjectId when subjects tie. AclComparer
 * uses this order to sort entry lists and binary-search them.
 */
using System;
using System.Collections.Generic;

using Ellavan.Common.SitLib.Upload.DataBase;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
	public class AceComparer : IComparer<Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry>
	{
		public int Compare(Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry x, Ellavan.Common.SitLib.Upload.DataBase.ConfRep.IConfRepSecurityEntry y)
		{
			int rs = x.SubjectId.CompareTo(y.SubjectId);
			if (rs == 0)
			{
				return x.PermissionObjectId.CompareTo(y.PermissionObjectId);
			}
			return rs;
		}
	}
}
