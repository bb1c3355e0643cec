using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.UI.SessionsState
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface ISessionsState
	{
		void RemoveContainerState(ContainerKey containerKey);
		void SetOrAddContainerSessions(ContainerKey containerKey, ContainerSessionsState containerSessions);
		void RemoveUnavailableContainers(ICollection<ContainerKey> availableContainers, ICancellationToken cancellationToken);
		void Save();
	}

	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// The session state of every container, as the command executor reads and updates it.
	/// </summary>
	public interface IContainerSessionsMapProvider : IProvider<IDictionary<ContainerKey, ContainerSessionsState>>
	{
		void UpdateHistoricalSessionState(ContainerKey containerKey, DateTime sessionTime, SessionState sessionState);
	}

	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// The session states as the UI shows them (stored by name).
	/// </summary>
	public enum UISessionState
	{
		None,
		NotUploaded,
		RunInProgress,
		Completed
	}
}
