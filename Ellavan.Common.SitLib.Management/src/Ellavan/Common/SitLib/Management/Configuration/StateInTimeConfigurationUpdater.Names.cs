// Lost half of StateInTimeConfigurationUpdater (the class is partial): the names it reads and
// writes, which are the ones StateInTimeConfigurationPaths holds, and the emptying of a list node.
using Ellavan.AuditCore;

namespace Ellavan.Common.SitLib.Management.Configuration
{
	public partial class StateInTimeConfigurationUpdater
	{
		private static class Constants
		{
			public const string RunInProgress = StateInTimeConfigurationPaths.StateRunInProgressValue;
			public const string StopInProgress = StateInTimeConfigurationPaths.StateStopInProgressValue;
			public const string Completed = StateInTimeConfigurationPaths.StateCompletedValue;
			public const string Failed = StateInTimeConfigurationPaths.StateFailedValue;
			public const string PartialCompleted = StateInTimeConfigurationPaths.StateCompletedPartiallyValue;
			public const string Stopped = StateInTimeConfigurationPaths.StateStoppedValue;

			public const string State = StateInTimeConfigurationPaths.StateAttribute;
			public const string StatusDateTimeString = StateInTimeConfigurationPaths.StatusDateTimeAttribute;
			public const string Description = StateInTimeConfigurationPaths.DescriptionAttribute;
			public const string UpdateCommandIdentificator = StateInTimeConfigurationPaths.UpdateCommandGUIDAttribute;
			public const string CommandName = StateInTimeConfigurationPaths.CommandNameAttribute;
			public const string SessionDateTime = StateInTimeConfigurationPaths.SessionTimeDateTimeAttribute;
			public const string ZeroSessionIdentificator = StateInTimeConfigurationPaths.ZeroSessionIdentificatorAttribute;

			public const string LongTermContainers = StateInTimeConfigurationPaths.LongTermStorageNodeName;
			public const string DatabaseContainers = StateInTimeConfigurationPaths.DatabaseNodeName;
		}

		/// <summary>
		/// Empties a container list node, in hand and in the store, so that the list written next
		/// holds only the containers given.
		/// </summary>
		private void WriteEmptyIfNotInclude(IACNode listNode)
		{
			foreach (var child in listNode.Children)
				listNode.RemoveChild(child);
			configServer.DeleteByParentPath(listNode.Path);
		}
	}
}
