/*
 * Collector-level catalog of extended container sessions keyed by ContainerKey, with an
 * availability check that throws.
 */
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;

namespace Ellavan.Common.Sit.Sessions.CollectorSessions.Extended
{
	public interface ICollectorSessionsExtended : ICatalog<ContainerKey, IContainerSessionsExtended>
	{
		void ThrowIfNotAvailable();
	}
}
