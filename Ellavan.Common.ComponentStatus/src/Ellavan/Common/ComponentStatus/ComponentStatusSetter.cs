/*
 * Writes a manually set status for one component of one container, either for a single scope or
 * for the container itself. Each call resolves the file path through ComponentStatusPathManager
 * and writes through a new ComponentStatusWriter. These are the same files that
 * DirectoryComponentStatusReader reads back.
 */
using System;
using System.Diagnostics;

namespace Ellavan.Common.ComponentStatus
{
	public class ComponentStatusSetter : IComponentStatusSetter
	{
		public ComponentStatusSetter(Guid containerId, string componentId, string directory)
		{
			this._containerId = containerId;
			this._componentId = componentId;
			this._directory = directory;
		}

		#region Implementation of IComponentStatusSetter

		public void SetScopeStatus(Guid scopeId, ComponentExecutionState state, string description)
		{
			var statusFile = ComponentStatusPathManager.GetScopeStatusFilePath(this._directory, this._containerId, scopeId, this._componentId);

			// Only null is replaced with the timestamped note; an empty description is written
			// unchanged.
			description = description ?? $"[{DateTime.Now}] Latest status was set manually (by administrator)";

			Trace.TraceInformation("Setting component {0} status. Path: {1}", scopeId, statusFile);

			IComponentStatusWriter writer = new ComponentStatusWriter(statusFile);
			writer.SetStatus(new ComponentStatus
			{
				ComponentId = this._componentId,
				State = state,
				Description = description
			});
		}

		/// <summary>
		/// The file sits directly in the container folder, so the reader treats it as the container
		/// status, with ItemId set to the container id.
		/// </summary>
		public void SetContainerStatus(ComponentExecutionState state, string description)
		{
			var statusFile = ComponentStatusPathManager.GetContainerStatusFilePath(this._directory, this._containerId, this._componentId);

			description = description ?? $"[{DateTime.Now}] Latest status was set manually (by administrator)";

			Trace.TraceInformation("Setting component {0} status. Path: {1}", this._containerId, statusFile);

			IComponentStatusWriter writer = new ComponentStatusWriter(statusFile);
			writer.SetStatus(new ComponentStatus
			{
				ComponentId = this._componentId,
				State = state,
				Description = description
			});
		}

		#endregion

		#region Private Members

		private readonly Guid _containerId;
		private readonly string _componentId;
		private readonly string _directory;
		#endregion
	}
}
