/*
 * License states: Freeware, Trial or Unavaliable.
 */
namespace Ellavan.AuditCoreHelpers.LicenseHelper
{
	public enum LicenseType
	{
		Freeware,
		Trial,
		Unavaliable
	}
}
