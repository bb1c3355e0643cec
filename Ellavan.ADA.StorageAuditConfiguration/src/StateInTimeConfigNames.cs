// Lost types of Ellavan.ADA.StorageAuditConfiguration, written from StateInTimeConfigurator: the
// names it stores under, the same ones the sibling state-in-time stores use (161, 111).
namespace Ellavan.ADA.StorageAuditConfiguration
{
	public static class StateInTimeConfigStorePaths
	{
		public static readonly string SitStateNodeName = "StateInTimeState";
		public static readonly string UpdateSitCommandNodeName = "UpdateSITCommand";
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
