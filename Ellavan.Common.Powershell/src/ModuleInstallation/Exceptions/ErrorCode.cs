namespace Ellavan.Common.Powershell.ModuleInstallation.Exceptions
{
	/// <summary>
	/// Which module-installation step failed: import, get, update or install.
	/// </summary>
	public enum ErrorCode
	{
		E_FAIL_IMPORT,
		E_FAIL_GET,
		E_FAIL_UPDATE,
		E_FAIL_INSTALL,

		// Added for 111 (ExchangeOnlineModuleInstaller): a module present in a version that fails.
		InvalidModuleVersion
	}
}
