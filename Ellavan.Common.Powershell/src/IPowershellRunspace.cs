/*
 * Internal contract that names a target server and produces a PowershellProxy for it.
 */
using System.Management.Automation.Runspaces;


namespace Ellavan.Common.Powershell
{
	internal interface IPowershellRunspace
	{
		string Server { get; }

		PowershellProxy Create();
	}
}
