/*
 * Contract for a disposable component whose Load call returns a DomainEventStatisticContainer.
 */
using System;
using Ellavan.ADA.Common.EventCollector;

namespace Ellavan.ADA.DirSyncMatcher
{
	public interface IAdAnalyzerEventStatisticManager : IDisposable
	{
		DomainEventStatisticContainer Load();
	}
}
