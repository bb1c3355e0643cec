// Written from its callers (SpaInstanceHost hosts it; 172's TaskService client calls it): the
// instance's ITaskService, which hands the host's calls to the instance's background task manager.
// Built like ManagementService: its parameters come from the service host of the current call.
using System;
using System.ServiceModel;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService;
using IBackgroundTaskManager = Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager.IBackgroundTaskManager;
using ManagerTaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;
using TaskStatus = Ellavan.Spa.Services.Interfaces.TaskStatus;

namespace Ellavan.Spa.Services
{
    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal sealed class TaskService : ITaskService, IPingService
    {
        private static readonly ILog LogThis = LogManager.GetCurrentClassLogger();

        private readonly IBackgroundTaskManager taskManager;

        public TaskService()
            : this(CustomServiceHostBase.GetParameters(OperationContext.Current, true).TaskManager)
        {
        }

        public TaskService(IBackgroundTaskManager taskManager)
        {
            this.taskManager = taskManager ?? throw new ArgumentNullException(nameof(taskManager));
        }

        public Ellavan.Spa.Common.Core.Tasks.ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan taskDelay, bool generateReport)
        {
            return taskManager.ScheduleDefaultDataCollectionTask(taskDelay, generateReport);
        }

        public TaskStatus? GetDefaultDataCollectionTaskStatus()
        {
            return Convert(taskManager.GetDefaultDataCollectionTaskStatus());
        }

        public TaskStatus? GetSynchronizationTaskStatus()
        {
            return Convert(taskManager.GetSynchronizationDataCollectionTaskStatus());
        }

        public bool IsAgentDeploying()
        {
            return taskManager.IsAgentDeploying();
        }

        void IPingService.Ping()
        {
            LogThis.Trace("Ping");
        }

        /// <summary>The manager's status as the host reads it: Completed stays Completed, any other state is a running task.</summary>
        private static TaskStatus? Convert(ManagerTaskStatus? status)
        {
            if (!status.HasValue)
                return null;
            return status.Value == ManagerTaskStatus.Completed ? TaskStatus.Completed : TaskStatus.Running;
        }
    }
}
