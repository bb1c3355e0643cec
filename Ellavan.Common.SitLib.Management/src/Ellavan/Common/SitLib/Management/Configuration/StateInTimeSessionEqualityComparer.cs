/*
 * Two sessions are equal when their SessionDateTime values match, ignoring Identificator; DateTime
 * equality compares ticks, not Kind.
 */
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Management.Configuration
{
	public class StateInTimeSessionEqualityComparer : IEqualityComparer<StateInTimeSessionInfo>
	{
		public bool Equals(StateInTimeSessionInfo x, StateInTimeSessionInfo y)
		{
			return x.SessionDateTime.Equals(y.SessionDateTime);
		}

		public int GetHashCode(StateInTimeSessionInfo obj)
		{
			return obj.SessionDateTime.GetHashCode();
		}
	}
}
