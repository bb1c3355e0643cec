/*
 * Runs usage-statistics collection for one container. It first checks that usage statistics are
 * enabled in the common configuration. It then hands the container's configured item keys to the
 * statistics manager and starts collection. A cancellation is logged at info level and any other
 * exception is logged as an error, so neither leaves the task action.
 */
using System;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics;
using Ellavan.Spa.Common.Sit.Task.Status;
// (Ellavan.Spa.Common.Utils.Extensions: Utils is a class here (Ellavan.Spa.Common); nothing of that namespace is used.)
// CancellationToken: aliased in GlobalUsings.cs (the Spa token is System.Threading's here).
using OperationCanceledException = System.OperationCanceledException;

namespace Ellavan.Spa.Sit.Container.CollectUsageStatistics
{
    internal class Task : Common.Sit.Task.Container.CollectUsageStatistics.Task
    {
        private readonly ILog _logger = LogManager.GetCurrentClassLogger();
        protected override void TaskAction(Common.Sit.Task.Container.CollectUsageStatistics.Arguments args, ref Report report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            try
            {
                // The common configuration is read again on every run. When statistics are
                // disabled, the run logs an error and returns early, and the report is not
                // assigned.
                if (!args.CommonConfigurationProvider.Get().UsageStatisticsConfiguration.Enabled)
                {
                    _logger.Error($"Trying to run Collect statistics task for disabled container Id = '{args.ContainerId}'");
                    return;
                }

                // If the base arguments are not this project's Arguments type, the cast throws
                // InvalidCastException, which the general catch below logs.
                var containerArgs = (Arguments)args;
                // ToList copies the keys of the container's ItemConfigurationMap into a new list.
                // These keys reach the manager before CollectStatistics is called.
                containerArgs.CollectStatisticsManager.UpdateConfiguration(containerArgs.ContainerConfigurationProvider.Get().ItemConfigurationMap.Keys.ToList(), cancellationToken);
                // Both calls receive the same token, so an OperationCanceledException from either
                // one lands in the first catch rather than the general one.
                containerArgs.CollectStatisticsManager.CollectStatistics(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                _logger.Info($"Canceling Collect statistics task for container '{args.ContainerId}'");
            }
            catch (Exception e)
            {
                _logger.Error($"Error running Collect statistics task for container '{args.ContainerId}'", e);
            }
        }
    }
}
