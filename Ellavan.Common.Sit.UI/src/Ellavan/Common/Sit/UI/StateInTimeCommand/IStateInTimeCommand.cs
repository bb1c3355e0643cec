using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.UI.SessionsState;

namespace Ellavan.Common.Sit.UI.StateInTimeCommand
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface IStateInTimeCommand
	{
		Guid UpdateCommandIdentificator { get; }
		string CommandName { get; }
		IDictionary<ContainerKey, ContainerSessionsStateExtended> ContainersSessions { get; }
	}
}
