/*
 * Names used in the configuration-store tree for state-in-time data: the root node, the
 * per-audited-system child, the container group nodes, attribute names and state strings. Three of
 * the node names come from resource fields rather than literals.
 */
using Ellavan.AuditCore;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
	internal static class StateInTimeConfigStorePaths
	{
		public static readonly string SitStateNodeName = RestStore3.RestStore4.ConnectionHandler.u8;
		public static readonly string SitStateAuditedSystemNodeName = RestStore3.RestStore4.AuditService.t9;
		public static readonly string UpdateSITCommandNodeName = RestStore3.RestStore4.AuditService.ub;
		public const string LongTermStorageNodeName = "LongTermStorage";
		public const string DatabaseNodeName = "Database";
		public const string StateAttribute = "State";
		public const string StatusDateTimeAttribute = "StatusDateTime";
		public const string CommandGUIDAttribute = "CommandGUID";
		public const string CommandNameAttribute = "CommandName";
		public const string UpdateCommandGUIDAttribute = "UpdateCommandGUID";
		public const string SessionTimeDateTimeAttribute = "SessionTime";
		/// <summary>
		/// Written only when the zero session id is not Guid.Empty; on read, a missing attribute
		/// falls back to the empty Guid.
		/// </summary>
		public const string ZeroSessionIdentificatorAttribute = "ZeroSession";
		public const string DescriptionAttribute = "Description";
		/// <summary>
		/// These six state strings are the keys of the configurator's state map, so a stored value
		/// outside them fails the lookup when state is read.
		/// </summary>
		public const string StateRunInProgressValue = "RunInProgress";
		public const string StateStopInProgressValue = "StopInProgress";
		public const string StateCompletedValue = "Completed";
		public const string StateFailedValue = "Failed";
		public const string StateCompletedPartiallyValue = "CompletedPartially";
		public const string StateStoppedValue = "Stopped";
		public const string RunCommandName = "Run";
		public const string StopCommandName = "Stop";
	}
}
