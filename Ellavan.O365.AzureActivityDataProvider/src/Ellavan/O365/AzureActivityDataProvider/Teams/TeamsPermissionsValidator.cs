/*
 * Checks that Teams data can be reached through Microsoft Graph. It lists the groups that pass the
 * Teams-only filter, then sends one batched GET for the first group's /groups/{id} resource,
 * retrying under RetryExecutionPolicy with the retry count from the settings. If no groups come
 * back, no request is made and Validate returns without error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class TeamsPermissionsValidator : IValidator
    {
        private readonly IGraphApiConnection _connection;
        private readonly AzureAdTeamsSettings _settings;

        public TeamsPermissionsValidator(IGraphApiConnection connection, AzureAdTeamsSettings settings)
        {
            _connection = connection;
            _settings = settings;
        }

        public void Validate()
        {
            var groups = GraphObjectsApiFactory.GraphObjectsApiFactoryInstance.CreateGraphObjectsApi<IGraphGroup>(_connection).GetAll(_connection, AzureADObjectFilter.FilterForTeamsOnlyGroup,
                true, (string)null);

            foreach (var group in groups)
            {
                // A batcher is built only for the first group, because the method returns once
                // that group has been checked.
                var graphBatcher = AzureAdTeamsCollector.GetGraphBatcher(_settings, _connection);
                var allRequests = new List<BatchRequest>
                {
                    new BatchRequest(new Guid(group.ObjectId), $"/groups/{group.ObjectId}", true)
                };

                // ToList materializes the batch results inside the retried delegate, so a failure
                // during enumeration also goes through ValidationErrorHandler.
                RetryExecutionPolicy.Execute(() => graphBatcher.ExecuteBatchGet(allRequests).ToList(), _settings.GlobalRetryCount, ValidationErrorHandler);
                return;
            }
        }

        /// <summary>
        /// Authentication errors are rethrown at once. Any other error is logged, and the thread
        /// then sleeps for GlobalRetryTimeoutSec seconds before the handler returns (for example,
        /// 30 becomes 30000 ms).
        /// </summary>
        private void ValidationErrorHandler(Exception ex)
        {
            if (ex is Ellavan.Common.AzureApi.GraphApi.AzureAdAuthenticationException)
            {
                throw ex;
            }
            System.Diagnostics.Trace.TraceInformation(string.Format("Error during validation. Retries before exception will occur: {0}", _settings.GlobalRetryCount) + ex);
            System.Diagnostics.Trace.TraceInformation(string.Format("Waiting for {0} seconds before retry", _settings.GlobalRetryTimeoutSec));
            System.Threading.Thread.Sleep(_settings.GlobalRetryTimeoutSec*1000);
        }
    }
}
