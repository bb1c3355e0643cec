/*
 * Disposable database manager with deadlock priority, version query and optimize call;
 * DeadlockPriorityLevel names -5, 0 and 5.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public enum DeadlockPriorityLevel
	{
		Low = -5,
		Normal = 0,
		High = 5
	}

	public interface IConfDbManager : IDisposable
	{
		int DeadlockPriority { get; set; }

		int GetDbVersion();

		void OptimizeDatabase();
	}
}
