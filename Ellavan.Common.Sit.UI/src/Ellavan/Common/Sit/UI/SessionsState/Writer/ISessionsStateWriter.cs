using System.Collections.Generic;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.UI.SessionsState.Writer
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface ISessionsStateWriter
	{
		void WriteContainerSessionState(ContainerKey containerKey, ContainerSessionsStateExtended sessionsState);
		void WriteSessionsState(IDictionary<ContainerKey, ContainerSessionsStateExtended> map);
		void RemoveDeletedContainers(ICollection<ContainerKey> availableContainers, ICancellationToken cancellationToken);
		void RemoveContainerSessions(ContainerKey containerKey);
	}
}
