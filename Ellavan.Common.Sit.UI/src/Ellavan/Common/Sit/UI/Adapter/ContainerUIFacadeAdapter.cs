using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.UI.SessionsState;

namespace Ellavan.Common.Sit.UI.Adapter
{
	/// <summary>
	/// Lost from the decompiled tree; written from its caller (ContainerUIFacadeCreationRepository):
	/// shows the common UI facade as the facade of one container. The state goes to the common
	/// facade under the container's key; the repository calls the handlers set here when the
	/// common facade asks for this container's upload or remove.
	/// </summary>
	internal class ContainerUIFacadeAdapter : IContainerUIFacade
	{
		private readonly IUIFacade uiFacade;
		private readonly ContainerKey containerKey;

		public ContainerUIFacadeAdapter(IUIFacade uiFacade, ContainerKey containerKey)
		{
			this.uiFacade = Throw.IfNullElseReturn(uiFacade, nameof(uiFacade));
			this.containerKey = Throw.IfNullElseReturn(containerKey, nameof(containerKey));
		}

		public Action<DateTime, ICancellationToken> OnHistoricalSessionRemoveHandler { get; set; }

		public Action<DateTime, Action<ItemKey, StatusLevel, Exception>, ICancellationToken> OnHistoricalSessionUploadHandler { get; set; }

		public void SetState(ContainerSessionsState state)
		{
			uiFacade.SetContainerSessionsState(containerKey, state);
		}
	}
}
