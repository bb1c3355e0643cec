using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.UI.SessionsState;

namespace Ellavan.Common.Sit.UI
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// The UI state of all containers of one audited system and the handlers that carry out the
	/// historical session upload and remove commands given in the UI.
	/// </summary>
	public interface IUIFacade : IDisposable
	{
		void SetContainerSessionsState(ContainerKey containerKey, ContainerSessionsState sessionsState);
		void RemoveContainerSessionsState(ContainerKey containerKey);
		void RemoveUnavailableContainers(ICollection<ContainerKey> availableContainerKeys, ICancellationToken cancellationToken);
		void UpdateState();
		void UnlockHistoricalSessions();
		Action<ContainerKey, DateTime, ICancellationToken> OnHistoricalSessionRemoveHandler { set; }
		Action<ContainerKey, DateTime, Action<ItemKey, DateTime, StatusLevel, Exception>, ICancellationToken> OnHistoricalSessionUploadHandler { set; }
	}
}
