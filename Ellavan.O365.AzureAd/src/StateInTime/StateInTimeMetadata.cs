/*
 * Input for StateInTimeDatabase: names, ids, the session date and the product code used when
 * registering the session and item, with CurrentSession passed as the zero-session flag.
 */
using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public class StateInTimeMetadata
	{
		public Guid ManagedObjectId { get; set; }

		public string ItemName { get; set; }

		public string ManagedObjectName { get; set; }

		public DateTime Session { get; set; }

		public bool CurrentSession { get; set; }

		public int Product { get; set; }
	}
}
