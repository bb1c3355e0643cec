/*
 * Host that starts a background task manager when opened and stops it when closed, writing a
 * common start or stop event to the event writer after each transition.
 */
using System;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Services;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations.Logging;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Common.Core.Services.Wrappers;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Core.Tasks;
using Ellavan.Spa.Core;
using Ellavan.Spa.Common.Logging;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    sealed class ServiceHost : Common.Core.Services.Host
    {
        #region Fields

        private readonly IBackgroundTaskManager m_BackgroundTaskManager;
        private readonly IDataSetWriter<LogEventInfo> m_EventWriter;

        #endregion

        #region Constructors/Finalizer

        /// <summary>
        /// Creates a new instance of <see cref="ServiceHost"/>
        /// </summary>
        /// <param name="backgroundTaskManager">Background task manager <see cref="IBackgroundTaskManager"/></param>
        /// <param name="eventWriter">EventLog writer <see cref="IDataSetWriter"/></param>
        public ServiceHost(IBackgroundTaskManager backgroundTaskManager, IDataSetWriter<LogEventInfo> eventWriter)
        {
            m_BackgroundTaskManager = backgroundTaskManager;
            m_EventWriter = eventWriter;
        }

        #endregion

        #region Operations

        protected override void OpenCore()
        {
            base.OpenCore();
            // The base open completes before background tasks start, and the start event is logged
            // only after both succeed; an exception from either one skips the event.
            m_BackgroundTaskManager.Start();

            LogUtils.LogEvent(m_EventWriter, HostEventsHelper.GetCommonStartServiceEvent());
        }

        protected override void CloseCore(TimeSpan timeout)
        {
            // Close runs in reverse order: background tasks stop before the base close, and each
            // call receives the full timeout rather than a share of it.
            m_BackgroundTaskManager.Stop(timeout);
            base.CloseCore(timeout);

            LogUtils.LogEvent(m_EventWriter, HostEventsHelper.GetCommonStopServiceCommonEvent());
        }

        #endregion
    }
}
