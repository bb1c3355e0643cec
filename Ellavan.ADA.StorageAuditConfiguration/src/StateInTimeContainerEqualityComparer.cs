/*
 * Two containers count as equal when their GUIDs match and their session lists match in the same
 * order, comparing session times only. Hashing on the GUID alone keeps equal containers hashing
 * alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.StorageAuditConfiguration
{
	public class StateInTimeContainerEqualityComparer : IEqualityComparer<StateInTimeContainerInfo>
	{
		private readonly StateInTimeSessionEqualityComparer sessionEqualityComparer = new StateInTimeSessionEqualityComparer();

		public bool Equals(StateInTimeContainerInfo x, StateInTimeContainerInfo y) => x.ContainerGuid.Equals(y.ContainerGuid)
					&& x.Sessions.SequenceEqual(y.Sessions, sessionEqualityComparer);

		public int GetHashCode(StateInTimeContainerInfo obj) => obj.ContainerGuid.GetHashCode();
	}
}
