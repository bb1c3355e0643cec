/*
 * Reads the last saved component status of one scope in a container from a file under the
 * container's status directory in the short-term repository. The file path is built from the
 * container id, the scope id and the file name, and a null result means that no status has been
 * saved for that scope yet.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.ComponentStatus;
using System;

namespace Ellavan.O365.ExchangeOnline
{
    internal static class StatusHelper
    {
        internal static ComponentStatus GetLastValidStatus(Guid containerId, ScopeCommonSettings scopeSettings, string repositoryShortTermFolderPath, string fileName)
        {
            var repositoryPathManager = new RepositoryPathManager(containerId, repositoryShortTermFolderPath);
            var scopeStatusFilePath = ComponentStatusPathManager.GetScopeStatusFilePath(repositoryPathManager.GetStatusDirectoryPath(), containerId, scopeSettings.Id, fileName);
            if (!System.IO.File.Exists(scopeStatusFilePath))
            {
                // there no any saved status yet;
                return null;
            }
            return StreamComponentStatusHelper.GetStatus(scopeStatusFilePath);
        }
    }
}
