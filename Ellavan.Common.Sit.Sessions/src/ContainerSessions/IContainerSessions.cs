using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.Session.Historical;

namespace Ellavan.Common.Sit.Sessions.ContainerSessions
{
	/// <summary>
	/// Lost from the decompiled tree, written from its implementers and callers: the historical
	/// sessions of one container, keyed by creation time.
	/// </summary>
	public interface IContainerSessions : ICatalog<SessionKey, IHistoricalSession>
	{
	}
}
