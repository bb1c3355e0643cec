// Lost type of this fork (the Deprecated folder): the same comparer as 025's StateInTimeContainerEqualityComparer,
// over this fork's state-in-time entities.
using System;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Comparer
{
	/// <summary>
	/// Containers are equal when their GUIDs match and their sessions match in the same order;
	/// ZeroSessionIdentificator is ignored.
	/// </summary>
	public class StateInTimeContainerEqualityComparer : IEqualityComparer<StateInTimeContainerInfo>
	{
		private readonly StateInTimeSessionEqualityComparer sessionEqualityComparer = new StateInTimeSessionEqualityComparer();

		public bool Equals(StateInTimeContainerInfo x, StateInTimeContainerInfo y) => x.ContainerGuid.Equals(y.ContainerGuid)
					&& x.Sessions.SequenceEqual(y.Sessions, sessionEqualityComparer);

		/// <summary>
		/// Hashes only the GUID, consistent with Equals since equal containers share a GUID.
		/// </summary>
		public int GetHashCode(StateInTimeContainerInfo obj) => obj.ContainerGuid.GetHashCode();
	}
}
