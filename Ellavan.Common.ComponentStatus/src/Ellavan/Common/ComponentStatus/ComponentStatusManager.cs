/*
 * Deletes the status folders of scopes that the container configuration no longer holds. It lists
 * the scope folders under this container's status directory through ComponentStatusPathManager and
 * removes each one whose Guid is not among the ScopeCommonSettings ids.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.IO;

namespace Ellavan.Common.ComponentStatus
{
	public class ComponentStatusManager : IComponentStatusManager
	{
		public ComponentStatusManager(CommonContainerConfiguration configuration, string directory)
		{
			this._directory = directory;
			this._configuration = configuration;
		}

		public void PerformStatusRetention()
		{
			try
			{
				foreach (var containerScopeDirectory in ComponentStatusPathManager.GetContainerScopeDirectories(this._directory, _configuration.Id))
				{
					// Folders of configured scopes are kept; folders whose names are not Guids
					// never appear in the list, so they are left in place.
					if (this._configuration.ScopeCommonSettings.FirstOrDefault(x => x.Id == containerScopeDirectory.Key) != null)
						continue;

					Trace.TraceInformation(
						"Deleting status directory {0}, no scope is present in container configuration.",
						containerScopeDirectory.Value);

					FileHelper.DeleteDirectorySafe(containerScopeDirectory.Value, false);
				}
			}
			catch (DirectoryNotFoundException)
			{
				// No status has been written for this container yet, so there is nothing to retain.
			}
		}

		private readonly CommonContainerConfiguration _configuration;
		private readonly string _directory;
	}
}
