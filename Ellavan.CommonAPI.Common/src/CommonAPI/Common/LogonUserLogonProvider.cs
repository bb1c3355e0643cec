/*
 * Lists logon provider choices as int-backed enum values.
 */
namespace Ellavan.CommonAPI.Common
{
	public enum LogonUserLogonProvider : int
	{
		/// <summary>
		/// Values are implicit, 0 through 3 in order, so reordering changes them.
		/// </summary>
		LOGON32_PROVIDER_DEFAULT,
		LOGON32_PROVIDER_WINNT35,
		LOGON32_PROVIDER_WINNT40,
		LOGON32_PROVIDER_WINNT50
	}
}
