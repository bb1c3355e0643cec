/*
 * Collects Azure AD group memberships into a membership directory derived from the snapshot root
 * and the snapshot time. The public Collect opens a transactional writer and a task provider for
 * the CollectingGroups types. It drives the provider's batches through a Graph batcher, commits
 * the writer, and then saves Success metadata in the same directory. Any exception is traced,
 * passed to ErrorLogger and, once the directory is known, recorded as Failed metadata, so the
 * outcome comes back as a bool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Common.AzureApi;
using Ellavan.Common.Services.IO;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.NationalClouds;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class AzureAdMembershipCollector
    {
        private readonly AzureAdMembershipCollectorSettings _settings;
        #region static fields

        /// <summary>
        /// The four group types handed to the task provider; being static, the set is shared by
        /// every collector instance.
        /// </summary>
        public static readonly HashSet<GroupType> CollectingGroups = new HashSet<GroupType>
        {
            GroupType.SecurityAssigned, GroupType.SecurityDynamic, GroupType.MailEnabledSecurity, GroupType.DistributionAssigned
        };

        #endregion

        public AzureAdMembershipCollector(AzureAdMembershipCollectorSettings settings)
        {
            _settings = settings;
        }

        public bool Collect()
        {
            string membershipDirectory = null;
            try
            {
                // If this call throws, membershipDirectory stays null and the catch writes no
                // metadata, since there is no directory to write to.
                membershipDirectory = SnapshotRepositoryPathManager.GetMembershipDirectory(_settings.SnapshotDirectory, _settings.SnapshotCollectorResult.SnapshotTime);

                ITransactionalWriter<GroupMembership> membershipWriter = new MembershipSnapshotWriter(membershipDirectory);
                using (membershipWriter)
                using (MembershipCollectingTaskProvider taskProvider = new MembershipCollectingTaskProvider(_settings, membershipWriter, CollectingGroups))
                {
                    Collect(taskProvider);

                    // Commit runs inside the using blocks, before disposal, and only after every
                    // batch has finished; an exception from Collect skips it, so the writer is
                    // disposed uncommitted.
                    membershipWriter.Commit();
                }

                // Success is saved only after the writer and provider are disposed, so an
                // exception during disposal is recorded as Failed instead.
                MembershipCollectionMetadataManager metadataManager = new MembershipCollectionMetadataManager(membershipDirectory);
                metadataManager.Save(new MembershipCollectionMetadata { CollectionResult = CollectionResult.Success });

                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to collect snapshot subset: {0}", ex);
                _settings.ErrorLogger(ex.Message);

                // A Save that throws here sits outside the try, so its exception reaches the
                // caller instead of a false result.
                if (!string.IsNullOrEmpty(membershipDirectory))
                {
                    MembershipCollectionMetadataManager metadataManager = new MembershipCollectionMetadataManager(membershipDirectory);
                    metadataManager.Save(new MembershipCollectionMetadata { CollectionResult = CollectionResult.Failed });
                }

                return false;
            }            
        }

        /// <summary>
        /// Sends each provider batch as one batched GET under the retry policy, then hands each
        /// response to the task whose Id equals the response's request id.
        /// </summary>
        private void Collect(MembershipCollectingTaskProvider taskProvider)
        {
            var batcher = GetMsGraphBatcher();
            foreach (var batch in taskProvider.ProvideMembershipCollectingBatches())
            {
                var responses = new List<BatchResponse>();
                var tasks = batch.Tasks.Select(t => t.Request).ToList();
                // The callback logs the exception and blocks the thread for GlobalRetryTimeoutSec
                // seconds; for example, 30 becomes Thread.Sleep(30000).
                var batchResult = RetryExecutionPolicy.Execute(
                    () => batcher.ExecuteBatchGet(tasks).ToList(),
                    _settings.MembershipSettings.GlobalRetryCount,
                    e =>
                    {
                        Trace.TraceInformation(
                            $"Global retry count reached: {_settings.MembershipSettings.GlobalRetryCount}"
                        + e.ToString());
                        Trace.TraceInformation(
                            $"Trying to reexecute failed requests in {_settings.MembershipSettings.GlobalRetryTimeoutSec} seconds");
                        Thread.Sleep(_settings.MembershipSettings.GlobalRetryTimeoutSec * 1000);
                    });

                // A null result leaves responses empty, so no task in this batch receives
                // ProcessResponse.
                if (batchResult != null)
                {
                    responses.AddRange(batchResult);
                }

                // ToDictionary throws on duplicate task Ids, which ends in the outer catch; a
                // response whose request id matches no task is skipped.
                var taskMap = batch.Tasks.ToDictionary(t => t.Id);
                foreach (BatchResponse response in responses)
                {
                    MembershipCollectingTask task;
                    if (taskMap.TryGetValue(response.Request.RequestId, out task))
                        task.ProcessResponse(response);
                }
            }
        }

        private VelleNoGraphBatcher GetMsGraphBatcher()
        {
            var settings = new BatcherPolicySettings
            {
                ErrorRetryCount = _settings.MembershipSettings.BatchingErrorRetryCount,
                NextLinkWaitTime = _settings.MembershipSettings.BatchingNextPageWaitTime,
                MandatoryWaitTime = _settings.MembershipSettings.BatchingMandatoryWaitTime,
            };
            // The cast gives both branches a common type; only the retry-after policy also
            // receives the configured minimum wait.
            IBatcherErrorPolicy policy = _settings.MembershipSettings.BatchingEnsureRetryAfterTime
                ? (IBatcherErrorPolicy)new RetryAfterBatcherPolicy(settings, _settings.MembershipSettings.BatchingMinimumRetryAfterTime)
                : new DefaultBatcherPolicy(settings);
            return new MsGraphPaginatedBatcher(GetConnection(), _settings.MembershipSettings.MsGraphBatchSize, policy, null);
        }

        private IGraphApiConnection GetConnection()
        {
            // The audit system path built from the scope id and the short-term archive path feeds
            // the endpoint configuration, which is combined with the authenticated client and the
            // Graph API version.
            RepositoryPathManager repositoryPathManager = new RepositoryPathManager(
                _settings.AzureAdSettings.ScopeSettings.Id,
                _settings.AzureAdSettings.CommonSettings.AuditArchive.ShortTermArchivePath,
                null);

            var apiConfig = ApiEndpointConfigFactory.Create(
                repositoryPathManager.GetAuditSystemPath(),
                _settings.AzureAdSettings.ScopeSettings.Id);

            return GraphObjectsApiFactory.GraphObjectsApiFactoryInstance.CreateGraphApiConnection(
                _settings.AuthenticatedClient,
                apiConfig,
                _settings.GraphApiConnectionSettings.GraphApiVersion);
        }
    }
}
