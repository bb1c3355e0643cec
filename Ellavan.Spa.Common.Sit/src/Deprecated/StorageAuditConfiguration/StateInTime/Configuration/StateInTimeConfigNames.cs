// Lost names of this fork of Ellavan.ADA.StorageAuditConfiguration (the Deprecated folder), the same as
// 025's StateInTimeConfigNames.cs (written there from StateInTimeConfigurator): the store's names.
namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration
{
	public static class StateInTimeConfigStorePaths
	{
		public static readonly string SitStateNodeName = "StateInTimeState";
		public static readonly string UpdateSitCommandNodeName = "UpdateSITCommand";
		// The names this fork's callers use for the same nodes.
		public static readonly string UpdateSITCommandNodeName = UpdateSitCommandNodeName;
		public static readonly string LongTermArchiveContainersNodeName = StateInTimeConfigNodes.LongTermContainers;
		public static readonly string DatabaseArchiveContainersNodeName = StateInTimeConfigNodes.DatabaseContainers;
	}

	public static class StateInTimeConfigNodes
	{
		public const string LongTermContainers = "LongTermStorage";
		public const string DatabaseContainers = "Database";
	}

	public static class StateInTimeConfigAttributes
	{
		public const string StateValue = "State";
		public const string StateDateTime = "StatusDateTime";
		public const string StateDescription = "Description";
		public const string StateUpdateCommandId = "UpdateCommandGUID";
		public const string CommandIdentificator = "CommandGUID";
		public const string CommandName = "CommandName";
		public const string SessionDateTime = "SessionTime";
		public const string LastRunSessionIdId = "ZeroSession";
	}

	/// <summary>
	/// Paths of one audited system's state node and of its pending update command node.
	/// </summary>
	public static class SitNodePathAccessor
	{
		public static string SitStateStatusNodePath(string auditedSystemIdentificator) => StateInTimeConfigStorePaths.SitStateNodeName + "\\" + auditedSystemIdentificator;

		public static string UpdateSitCommandNodePath(string auditedSystemIdentificator) => StateInTimeConfigStorePaths.UpdateSitCommandNodeName + "\\" + auditedSystemIdentificator;
	}
}
