using System;
using Ellavan.ADA.Common.EventCollector;

namespace Ellavan.ADA.DirSyncMatcher.AuditIn.AuditorLogic
{
	/// <summary>
	/// Loads domain event statistics; disposing frees what it holds.
	/// </summary>
	public interface IAdAnalyzerEventStatisticManager : IDisposable
	{
		DomainEventStatisticContainer Load();
	}
}
