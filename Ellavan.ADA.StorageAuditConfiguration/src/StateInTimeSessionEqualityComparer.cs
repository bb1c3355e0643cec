/*
 * Sessions match by date-time alone and the identificator is ignored. Two sessions with different
 * ids but the same time are therefore equal.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.StorageAuditConfiguration
{
	public class StateInTimeSessionEqualityComparer : IEqualityComparer<StateInTimeSessionInfo>
	{
		public bool Equals(StateInTimeSessionInfo x, StateInTimeSessionInfo y) => x.SessionDateTime.Equals(y.SessionDateTime);

		public int GetHashCode(StateInTimeSessionInfo obj) => obj.SessionDateTime.GetHashCode();
	}
}
