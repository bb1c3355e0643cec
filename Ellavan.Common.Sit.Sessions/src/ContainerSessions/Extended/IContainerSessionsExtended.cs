/*
 * Container sessions extended with a catalog of historical sessions keyed by SessionKey, and two
 * zero sessions, ZeroSession and DatabaseSession, each deletable on its own.
 */
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Sessions.ContainerSessions.Extended
{
	public interface IContainerSessionsExtended : IContainerSessions, ICatalog<SessionKey, IHistoricalSession>
	{
		IZeroSession ZeroSession { get; }
		IZeroSession DatabaseSession { get; }
		void DeleteZeroSession();
		void DeleteDatabaseSession();
	}
}
