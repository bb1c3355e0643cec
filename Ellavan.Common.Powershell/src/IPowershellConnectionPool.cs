/*
 * Contract for a disposable pool that runs queued actions, each given a connection.
 */
using System;


namespace Ellavan.Common.Powershell
{
	public interface IPowershellConnectionPool : IDisposable
	{
		bool Disposed { get; }

		void QueueUserWorkItem(Action<IPowershellConnection> action);
	}
}
