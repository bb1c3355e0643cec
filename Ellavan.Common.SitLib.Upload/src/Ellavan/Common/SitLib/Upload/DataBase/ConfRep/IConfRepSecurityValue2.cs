/*
 * Read-only ACL value: integer type, inherited flag, its entries and a size.
 */
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
	public interface IConfRepSecurityValue2
	{
		int AclType { get; }

		bool Inherited { get; }

		ICollection<IConfRepSecurityEntry> SecurityEntries { get; }

		int Size { get; }
	}
}
