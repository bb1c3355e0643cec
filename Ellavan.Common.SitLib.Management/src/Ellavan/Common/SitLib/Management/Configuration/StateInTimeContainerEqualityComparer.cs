/*
 * Compares containers by ContainerGuid and by their Sessions in order, using session time
 * equality; ZeroSessionIdentificator is ignored.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.SitLib.Management.Configuration
{
	public class StateInTimeContainerEqualityComparer : IEqualityComparer<StateInTimeContainerInfo>
	{
		private readonly StateInTimeSessionEqualityComparer _stateInTimeSessionEqualityComparer = new StateInTimeSessionEqualityComparer();

		public bool Equals(StateInTimeContainerInfo x, StateInTimeContainerInfo y)
		{
			return x.ContainerGuid.Equals(y.ContainerGuid) && x.Sessions.SequenceEqual(y.Sessions, _stateInTimeSessionEqualityComparer);
		}

		public int GetHashCode(StateInTimeContainerInfo obj)
		{
			// Hashing only the Guid stays consistent, since equal containers always share it.
			return obj.ContainerGuid.GetHashCode();
		}
	}
}
