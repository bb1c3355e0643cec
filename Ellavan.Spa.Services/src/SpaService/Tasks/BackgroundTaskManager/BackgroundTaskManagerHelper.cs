/*
 * Static helpers for the background task manager. WaitForFinishedTasks waits on tracked tasks but
 * leaves out timer tasks. ScheduleTaskCore tracks a task and then hands it to a scheduler.
 * GetParameters builds a Parameters bundle from initialization data: it wraps the health provider
 * and event writers and assembles an audit archive manager. If anything fails partway, it releases
 * what it has built and rethrows.
 */
using System.Collections.Generic;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Threading;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using System;
using System.Globalization;
using System.Linq;
using Ellavan.Spa.Common.Core.Tasks;

namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
    internal static partial class BackgroundTaskManagerHelper
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        public static void WaitForFinishedTasks(ReferenceCountWrapperCollection<Common.Task> tasks, IEnumerable<ResourceWrapper<Common.Task>> timerTasks, TimeSpan timeout)
        {
            // Unwraps each timer task so it can be matched against the tracked tasks by the set's
            // equality.
            HashSet<Common.Task> timerTsk = timerTasks.Select(t => t.Get()).ToHashSet();
            // Changes the caller's collection: timer tasks are removed permanently, so the wait
            // below does not block on them.
            tasks.RemoveWhere(timerTsk.Contains);
            WaitForFinishedTasks(tasks, timeout);
        }

        public static void WaitAndRunSynchronizedTaskHandlerError(Exception exception)
        {
            Log.Error(@"Task executed with failures", exception);
        }

        public static void WaitAndRunConfigurationTaskHandlerError(Exception exception)
        {
            Log.Error(@"Task executed with failures", exception);
        }
        public static ITimerTaskScheduler GetDefaultTimerTaskScheduler()
        {
            // Each call asks for an immediate-start scheduler; nothing is cached here.
            return TimerTaskScheduler.GetImmediateStartScheduler();
        }
        public static ISharePointServiceProvider GetSharePointServiceProvider(IManagedObjectConfiguration configuration)
        {
            ISharePointServiceProvider sharePointServiceProvider = ServiceHelper.GetSharePointServiceProvider(configuration);
            return sharePointServiceProvider;
        }

        public static void ScheduleTaskCore(Common.Task task, ReferenceCountWrapperCollection<Common.Task> guardedTasks, ITaskScheduler scheduler)
        {
            // The using disposes the wrapper whether or not Execute throws. Execute receives the
            // result of Detach.
            using (var customResourceWrapperTask = WrappersHelper.CreateResourceWrapper(task))
            {
                // The task is added to guardedTasks before it is scheduled. If Execute throws, the
                // task stays in the collection.
                guardedTasks.Add(customResourceWrapperTask.Get());
                scheduler.Execute(customResourceWrapperTask.Detach(), false);
            }
        }

        public static Parameters GetParameters(ICreationPolicy<IInitializationData> policy, CancellationToken cancellationToken)
        {
            // Called outside the try, so a failure here has nothing to clean up.
            IInitializationData initializationData = policy.Create();
            Parameters parameters = new Parameters() ;
            try
            {
                parameters.ManagedObjectConfiguration= initializationData.ManagedObjectConfiguration;
                parameters.ConsoleConfiguration= initializationData.ConsoleConfiguration;
                parameters.CacheDataManager= initializationData.CacheDataManager;
                parameters.ManagedObject= initializationData.ManagedObject;
                parameters.GetItemValueFunc= initializationData.GetItemValueFunc;
                parameters.LicenseManager= initializationData.LicenseManager;
                parameters.ItemKey= initializationData.ItemKey;
                parameters.HostConfigurationManager= initializationData.HostConfigurationManager;

                var eventWriter = initializationData.AuditEventWriter;
                var securityEventWriter = initializationData.SecurityEventWriter;
                // View events go through a writer that is paired with the view-event cache taken
                // from the same cache manager.
                var viewEventFileWriter = new SharePointEventFileWriter<Ellavan.SharePoint.Audit.Services.Interfaces.ViewEvent, Ellavan.SharePoint.Audit.Services.Interfaces.CustomSharePointEvent>
                {
                    EventFileWriter = initializationData.ViewEventWriter,
                    Cache = initializationData.CacheDataManager.GetViewEventCacheManager()
                };

                parameters.EventWriters = new EventFileWriterHolder(eventWriter, securityEventWriter, viewEventFileWriter);

                var healthProvider = initializationData.HealthProvider;
                // The raw health provider is wrapped, and the wrapper is passed to every consumer
                // below, together with a fixed set of event ids to exclude.
                parameters.HealthProvider = new HealthProviderProxy(healthProvider)
                {
                    CustomExcludeEvents = new HashSet<int> { 2013, 2012 }
                };

                // Needs the wrapped HealthProvider assigned above, which is why this step comes
                // after the proxy is created.
                var arcivesErrorHandler = AuditArchiveHelper.GetSaveErrorHandlerFactory(parameters.ConsoleConfiguration, parameters.HealthProvider);

                // The copier's waits use the cancellation token's wait handle. The manager gets a
                // multithreaded monitor lock model, the invariant culture, and a log-event reader.
                var managerParams = new AuditArchiveManagerParams(initializationData.AuditArchiveDataFactory, parameters.ConsoleConfiguration, arcivesErrorHandler, AuditArchiveManagerParams.GetDefaultAuditArchiveCopierFactory(parameters.ManagedObject, parameters.GetItemValueFunc, parameters.ConsoleConfiguration, new WaitPolicy(cancellationToken.WaitHandle), parameters.HealthProvider), parameters.HealthProvider, new MultithreadedModel<MonitorResourceLock>(), CultureInfo.InvariantCulture, new DataSetCustomReader(new LogEventFactory()));
                parameters.AuditArchiveManager = new AuditArchiveManager(managerParams);

                return parameters;

            }
            catch
            {
                // Releases whatever was already set on parameters, then rethrows the original
                // exception with its stack intact.
                DisposeParameters(parameters);
                throw;
            }
        }

        /// <summary>
        /// The null-conditional calls make this work on a partly built bundle. The archive manager
        /// is released before the health provider it was given. The cast throws
        /// InvalidCastException if HealthProvider is set but is not a
        /// DataSetWriterProxy&lt;LogEventInfo&gt;.
        /// </summary>
        public static void DisposeParameters(Parameters parameters)
        {
            parameters.AuditArchiveManager?.Dispose();

            ((DataSetWriterProxy<LogEventInfo>)parameters.HealthProvider)?.Dispose();
        }
    }
}
