using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.UI.SessionsState.Reader
{
	/// <summary>
	/// Lost from the decompiled tree; written from its implementers and callers (064, 060).
	/// </summary>
	public interface ISessionStateReader
	{
		ZeroSessionUploadState GetZeroSessionState(ContainerKey containerKey);
		ContainerHistoricalSessionsHolder GetHistoricalSessionsOnStorage(IACNode databaseContainerNode, IACNode ltsContainerNode);
		IDictionary<ContainerKey, ContainerSessionsStateExtended> ReadContainersSessions(IACNode auditedSystemNode);
	}
}
