/*
 * Builds the on-disk layout for status files. A folder named by the container Guid sits under the
 * status root and holds one "<componentId>.stat" file per component for container status. It also
 * holds one subfolder per scope Guid with that scope's files. A second overload puts files under a
 * folder named by the tenant instead.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ellavan.Common.Services;

namespace Ellavan.Common.ComponentStatus
{
	/// <summary>
	/// Enecapulates path manipulation logic for status controller.
	/// </summary>
	public static class ComponentStatusPathManager
	{
		public static string GetScopeStatusFilePath(string statusDirectory, Guid containerId, Guid scope, string componentId)
		{
			return Path.Combine(GetContainerStatusDirectory(statusDirectory, containerId), scope.ToString(), componentId + ".stat");
		}

		public static string GetScopeStatusFilePath(string statusDirectory, string tenantName, string componentId)
		{
			return Path.Combine(statusDirectory, tenantName, componentId + ".stat");
		}

		public static string GetContainerStatusFilePath(string statusDirectory, Guid containerId, string componentId)
		{
			return Path.Combine(GetContainerStatusDirectory(statusDirectory, containerId), componentId + ".stat");
		}

		public static string GetContainerStatusDirectory(string statusDirectory, Guid containerId)
		{
			return Path.Combine(statusDirectory, containerId.ToString());
		}

		/// <summary>
		/// Returns the scope Guid and full path of each immediate subfolder whose name
		/// GuidServices.TryParse accepts. Directory.GetDirectories throws
		/// DirectoryNotFoundException when the container folder does not exist, and
		/// ComponentStatusManager catches it.
		/// </summary>
		public static List<KeyValuePair<Guid, string>> GetContainerScopeDirectories(string statusDirectory, Guid containerId)
		{
			var containerStatusDirectory = GetContainerStatusDirectory(statusDirectory, containerId);
			var result = new List<KeyValuePair<Guid, string>>();

			var directories = Directory.GetDirectories(containerStatusDirectory, "*", SearchOption.TopDirectoryOnly);
			foreach (var directory in directories)
			{
				Guid scopeId;
				if (GuidServices.TryParse(new DirectoryInfo(directory).Name, out scopeId))
					result.Add(new KeyValuePair<Guid, string>(scopeId, directory));
			}

			return result;
		}
	}
}
