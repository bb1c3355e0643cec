/*
 * Client for the task service. Each query forwards to the channel and returns the remote value
 * unchanged. Ping goes through the channel cast to IPingService and writes a trace entry once it
 * returns.
 */
using System;

using Common.Logging;
using ChangeSummaryReportParameters = Ellavan.Spa.Common.Core.Tasks.ChangeSummaryReportParameters;
using Ellavan.Spa.Common.Services;

using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    internal class TaskServiceClient
        : ClientBaseEx<ITaskService>
            , ITaskService
            , IPingService
    {
        /// <summary>The endpoint comes from the instance program's configuration file (ServiceClientFactory).</summary>
        public TaskServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        public ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan taskDelay, bool generateReport)
        {
            ChangeSummaryReportParameters result = this.Channel.ScheduleDefaultDataCollectionTask(taskDelay, generateReport);
            return result;
        }

        /// <summary>
        /// The nullable status passes through untouched. A null from the service reaches the caller
        /// as null.
        /// </summary>
        public TaskStatus? GetDefaultDataCollectionTaskStatus()
        {
            return this.Channel.GetDefaultDataCollectionTaskStatus();
        }

        public TaskStatus? GetSynchronizationTaskStatus()
        {
            return this.Channel.GetSynchronizationTaskStatus();
        }

        public bool IsAgentDeploying()
        {
            return this.Channel.IsAgentDeploying();
        }

        /// <summary>
        /// The trace runs only after the remote Ping returns. If Ping throws, the exception
        /// propagates and "Success" is not logged.
        /// </summary>
        void IPingService.Ping()
        {
            ((IPingService)this.Channel).Ping();
            Logger.Trace("Success");
        }
    }
}
