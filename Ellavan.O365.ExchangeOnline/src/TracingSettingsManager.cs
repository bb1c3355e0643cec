/*
 * Finds tracing settings by falling back from the most specific stored file to built-in defaults.
 * LoadByItem looks in the managed object's folder and LoadByContainer in the container's folder
 * under the short-term archive path. When that file does not load, both fall back to LoadCommon,
 * which tries the shared Exchange path and then TracingSettingsFactory's defaults.
 */
using System;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;

namespace Ellavan.O365.ExchangeOnline
{
    public class TracingSettingsManager
    {
        private readonly string shortTermArchivePath;

        public TracingSettingsManager(string shortTermArchivePath)
        {
            this.shortTermArchivePath = shortTermArchivePath;
        }

        public TracingSettings LoadByItem(Guid itemId)
        {
            var repositoryPathManager = new RepositoryPathManager(itemId, shortTermArchivePath);
            TracingSettings tracingSettings;
            // An item's own file replaces the common settings entirely; nothing is merged between
            // levels.
            if (TracingSettingsXmlFileStorage.TryLoad(repositoryPathManager.GetBaseManagedObjectPath(), out tracingSettings))
            {
                return tracingSettings;
            }

            return LoadCommon();
        }

        public TracingSettings LoadByContainer(Guid containerId)
        {
            var repositoryPathManager = new RepositoryContainerPathManager(containerId, shortTermArchivePath);
            TracingSettings tracingSettings;
            if (TracingSettingsXmlFileStorage.TryLoad(repositoryPathManager.GetContainerBasePath(), out tracingSettings))
            {
                return tracingSettings;
            }

            return LoadCommon();
        }

        public TracingSettings LoadCommon()
        {
            var repositoryPathManager = new RepositoryExchOnlinePathManager(this.shortTermArchivePath);

            TracingSettings tracingSettings;
            if (TracingSettingsXmlFileStorage.TryLoad(repositoryPathManager.GetExchangePath(), out tracingSettings))
            {
                return tracingSettings;
            }

            // Reached only when no settings file loads at this level.
            tracingSettings = TracingSettingsFactory.CreateDefaultTracingSettings();
            return tracingSettings;
        }
    }
}
