/*
 * Collects usage statistics for one container, but only while usage statistics are enabled in the
 * common configuration. The base arguments are downcast to the local Arguments type to reach the
 * collect manager. The manager is given the current container flags and item map, then asked to
 * collect. Collection errors are logged, not rethrown, and a common success message is registered
 * afterwards in either case.
 */
using System;
using Common.Logging;
using Ellavan.O365.Spa.Sit.Collect.Manager;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Container.CollectUsageStatistics
{
    internal class Task : Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Task
    {
        private readonly ILog _logger = LogManager.GetCurrentClassLogger();

        public Task()
        {
        }

        protected override void TaskAction(Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics.Arguments baseArgs,
            ref Report report, IStatusRegistrator registrator, CancellationToken ct)
        {
            // The common configuration is read before anything else; when usage statistics are
            // disabled, the method returns without registering any status for this container.
            var usageStatisticsConfiguration = baseArgs.CommonConfigurationProvider.Get().UsageStatisticsConfiguration;
            if (!usageStatisticsConfiguration.Enabled)
            {
                return;
            }

            // The cast sits outside the try, so arguments of another type raise
            // InvalidCastException to the caller instead of being logged here.
            var args = (Arguments)baseArgs;
            try
            {
                var containerConfiguration = args.ContainerConfigurationProvider.Get();
                // Configuration is pushed before CollectStatistics so collection runs with the
                // container's current flags; the usage-statistics flag passed here is always true
                // because of the early return.
                args.ContainerCollectManager.UpdateConfiguration(
                    containerConfiguration.IsStateInTimeEnabled(),
                    containerConfiguration.IsAicEnabled(),
                    usageStatisticsConfiguration.Enabled,
                    containerConfiguration.ItemConfigurationMap);
                args.ContainerCollectManager.CollectStatistics();
            }
            catch (Exception ex)
            {
                _logger.Error($"Error occurred while collecting data for usage statistics for container with Id: {args.ContainerId}.", ex);
            }

            // Placed after the catch, so this success message is registered even when collection
            // threw.
            registrator.AddCommonSucceeded($"Container '{args.ContainerId}' of type '{"O365"}' has finished collecting usage statistics.");
        }
    }
}
