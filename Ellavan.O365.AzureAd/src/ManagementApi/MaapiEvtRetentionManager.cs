// Lost from the tree; written from its callers (ManagementApiWorkflowManager,
// MicrosoftTeamsWorkflowManager) and its base EventRetentionManager: the retention of the
// Management API event files. Event files are kept for the seven days that the Management API
// itself keeps content (EventCollector's limit); small files are kept for one day.
using System;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class MaapiEvtRetentionManager : EventRetentionManager
    {
        private static readonly TimeSpan EventFileRetention = TimeSpan.FromDays(7);

        private static readonly TimeSpan EmptyFileRetention = TimeSpan.FromDays(1);

        public MaapiEvtRetentionManager(IEventFileRepositoryManager repositoryManager)
            : base(repositoryManager, DateTime.UtcNow - EventFileRetention, DateTime.UtcNow - EmptyFileRetention)
        {
        }
    }
}
