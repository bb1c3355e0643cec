/*
 * Read-only security entry: one subject Guid and one integer permission object id.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
	public interface IConfRepSecurityEntry
	{
		Guid SubjectId { get; }
		int PermissionObjectId { get; }
	}
}
