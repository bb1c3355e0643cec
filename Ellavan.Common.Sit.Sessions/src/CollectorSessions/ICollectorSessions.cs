/*
 * Collector-level catalog of container sessions keyed by ContainerKey, plus an availability check
 * that throws.
 */
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.ContainerSessions;

namespace Ellavan.Common.Sit.Sessions.CollectorSessions
{
	public interface ICollectorSessions: ICatalog<ContainerKey, IContainerSessions>
	{
		void ThrowIfNotAvailable();
	}
}
