/*
 * Holds the container identity and database operator that DatabaseSynchronizationManager reads for
 * every lookup and delete.
 */
using System;

namespace Ellavan.Common.StateInTimeUpload
{
	public class DatabaseSynchronizationManagerSettings
	{
		public string ContainerName { get; set; }
		public int ProductId { get; set; }
		public Guid ContainerId { get; set; }
		public DatabaseOperator DbManager { get; set; }
	}
}
