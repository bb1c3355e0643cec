/*
 * Reads one component's status files for a container from the ComponentStatusPathManager layout
 * and packs them into a ContainerComponentStatus. The container file becomes ContainerStatus, and
 * each configured scope's file becomes a scope entry. ComponentStatusConverter groups the entries
 * by the ItemId stamped on each one.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Common.ComponentStatus
{
	public class DirectoryComponentStatusReader : IComponentStatusReader
	{
		private IEnumerable<ScopeCommonSettings> _scopeItems;
		private Guid _containerId;
		private string _directory;

		public DirectoryComponentStatusReader(Guid containerId, IEnumerable<ScopeCommonSettings> scopeItems, string directory)
		{
			this._scopeItems = scopeItems;
			this._containerId = containerId;
			this._directory = directory;
		}

		#region IComponentStatusReader implementation
		/// <summary>
		/// Only the scopes passed to the constructor are probed. Missing files, and files for which
		/// StreamComponentStatusHelper returns null, are skipped, so the result may hold a null
		/// ContainerStatus and an empty scope list.
		/// </summary>
		public ContainerComponentStatus GetStatus(string componentId)
		{
			var result = new ContainerComponentStatus { ComponentId = componentId, ContainerStatus = this.GetContainerStatus(componentId) };
			foreach (var scopeItem in this._scopeItems)
			{
				var scopeStatus = this.GetScopeStatus(componentId, scopeItem);
				if (scopeStatus == null)
					continue;
				result.ScopeStatuses.Add(scopeStatus);
			}

			return result;
		}
		#endregion

		/// <summary>
		/// ItemId is set to the container id here, which keeps container entries apart from scope
		/// entries.
		/// </summary>
		private ItemStatus GetContainerStatus(string componentId)
		{
			var statusFile = ComponentStatusPathManager.GetContainerStatusFilePath(this._directory, this._containerId, componentId);
			if (File.Exists(statusFile))
			{
				var status = StreamComponentStatusHelper.GetStatus(statusFile);
				if (status != null)
					return new ItemStatus
					{
						ComponentId = status.ComponentId,
						State = status.State,
						Description = status.Description,
						CreationTime = status.CreationTime,
						ItemId = this._containerId
					};

			}
			return null;
		}

		private ItemStatus GetScopeStatus(string componentId, ScopeCommonSettings scope)
		{
			// ItemId comes from the scope setting rather than from the file, so the entry is
			// grouped under the scope it was read for.
			var statusFile = ComponentStatusPathManager.GetScopeStatusFilePath(this._directory, this._containerId, scope.Id, componentId);

			if (File.Exists(statusFile))
			{
				var status = StreamComponentStatusHelper.GetStatus(statusFile);
				if (status != null)
					return new ItemStatus
					{
						ComponentId = status.ComponentId,
						State = status.State,
						Description = status.Description,
						CreationTime = status.CreationTime,
						ItemId = scope.Id
					};
			}
			return null;
		}
	}
}
