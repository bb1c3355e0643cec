// Lost type of this fork (the Deprecated folder): the same comparer as 025's StateInTimeSessionEqualityComparer,
// over this fork's state-in-time entities.
using System.Collections.Generic;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Comparer
{
	/// <summary>
	/// Sessions compare by time only; two sessions with different identificators but equal times
	/// are equal.
	/// </summary>
	public class StateInTimeSessionEqualityComparer : IEqualityComparer<StateInTimeSessionInfo>
	{
		public bool Equals(StateInTimeSessionInfo x, StateInTimeSessionInfo y) => x.SessionDateTime.Equals(y.SessionDateTime);

		public int GetHashCode(StateInTimeSessionInfo obj) => obj.SessionDateTime.GetHashCode();
	}
}
