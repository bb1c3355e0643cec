/*
 * Contract for a disposable PowerShell command: it holds command or script text, a timeout and
 * ordered parameters, and Execute returns the resulting PSObject collection.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;


namespace Ellavan.Common.Powershell
{
	public interface IPowershellCommand : IDisposable
	{
		string CommandText { get; set; }

		bool IsScript { get; set; }

		TimeSpan CommandTimeout { get; set; }

		IList<PowershellCommandParameter> Parameters { get; }

		ICollection<PSObject> Execute();
	}
}
