/*
 * The three states a PowerShell connection reports: closed, open or broken.
 */
namespace Ellavan.Common.Powershell
{
	public enum PowershellConnectionState
	{
		Closed,
		Open,
		Broken
	}
}
