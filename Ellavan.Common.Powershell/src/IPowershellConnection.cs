/*
 * Contract for a disposable PowerShell connection to a server: call Open, then create commands
 * from it.
 */
using System;


namespace Ellavan.Common.Powershell
{
	public interface IPowershellConnection : IDisposable
	{
		PowershellConnectionState State { get; }

		string Server { get; }

		TimeSpan ConnectionTimeout { get; }

		void Open();

		IPowershellCommand CreateCommand();
	}
}
