using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.UI.SessionsState;

namespace Ellavan.Common.Sit.UI
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// The UI facade of one container: its session state and the handlers of its historical
	/// session upload and remove commands.
	/// </summary>
	public interface IContainerUIFacade
	{
		void SetState(ContainerSessionsState state);
		Action<DateTime, ICancellationToken> OnHistoricalSessionRemoveHandler { get; set; }
		Action<DateTime, Action<ItemKey, StatusLevel, Exception>, ICancellationToken> OnHistoricalSessionUploadHandler { get; set; }
	}
}
