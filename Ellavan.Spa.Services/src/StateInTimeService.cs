/*
 * Exposes the state-in-time collection controls as a service. Each operation writes a debug trace
 * line, resolves the SitInstanceManager from the parameters of the host serving the current call
 * and forwards to it. Results come back unchanged, except the status level, which is converted to
 * LogEventLevel.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Services.SpaService;
using Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager;
using global::Common.Logging;

namespace Ellavan.Spa.Services
{
    /// <summary>
    /// Exceptions from operations go through ErrorHandler, with ServerRuntimeException given as the
    /// default exception type.
    /// </summary>
    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    public class StateInTimeService : IStateInTimeService, IPingService
    {
        #region Fields

        private static readonly ILog s_log = LogManager.GetCurrentClassLogger();

        #endregion //Fields

        #region Methods

        private static SitInstanceManager GetManager()
        {
            // Depends on OperationContext.Current, which is set only while a service operation is
            // executing; the manager is looked up again on every call rather than cached.
            return CustomServiceHostBase.GetParameters(OperationContext.Current, true).SitInstanceManager;
        }

        public void Ping()
        {
            // Ping logs twice: once at Debug through Trace and once at Trace level.
            Trace(nameof(Ping));
            s_log.Trace("Ping");
        }

        public LogEventLevel GetCollectStatusLevel()
        {
            Trace(nameof(GetCollectStatusLevel));
            var result = TypeConverter.Convert(GetManager().GetCollectStatusLevel());
            return result;
        }

        public List<string> GetAvailableSnapshots()
        {
            Trace(nameof(GetAvailableSnapshots));
            var result = GetManager().GetAvailableSnapshots();
            return result;
        }

        public InstanceTaskStates GetTaskState()
        {
            Trace(nameof(GetTaskState));
            var result = GetManager().GetTaskState();
            return result;
        }

        public bool StartCollect(SitConfiguration configuration)
        {
            Trace(nameof(StartCollect));
            var result = GetManager().StartCollect(configuration);
            return result;
        }

        public bool CancelCollect()
        {
            Trace(nameof(CancelCollect));
            return GetManager().CancelCollect();
        }

        private void Trace(string methodName)
        {
            // The message is the class name and operation name joined by a colon, for example
            // StateInTimeService:Ping.
            s_log.Debug($"{nameof(StateInTimeService)}:{methodName}");
        }

        #endregion //Methods
    }
}
