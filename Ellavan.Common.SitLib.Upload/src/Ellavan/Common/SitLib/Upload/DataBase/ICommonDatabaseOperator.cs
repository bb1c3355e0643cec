/*
 * Base disposable database operator: cancel, close connection, deadlock priority, trace event.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public interface ICommonDatabaseOperator : IDisposable
	{
		void Cancel();

		int DeadlockPriority { set; get; }

		void CloseConnection();

		event TraceEventHandler TraceEvent;
	}
}
