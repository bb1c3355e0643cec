/*
 * Answers health queries and pings for a WCF host. The health data comes from an
 * IHealthDataProvider, either passed in directly or built from the current operation context's
 * host parameters. The log-event summary is read from the provider and re-keyed into this
 * service's own level type, while a ping only writes a trace entry.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService;

#endregion

namespace Ellavan.Spa.Services
{
    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    public class HealthService : IHealthService, IPingService
    {
        #region Fields 

        private static readonly ILog LogThis = LogManager.GetCurrentClassLogger();

        private readonly IHealthDataProvider _mHealthDataProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves the provider from OperationContext.Current.
        /// </summary>
        public HealthService()
            : this(GetHealthDataProvider(OperationContext.Current))
        {
        }

        public HealthService(IHealthDataProvider provider)
        {
            _mHealthDataProvider = provider;
        }

        #endregion

        #region IHealthService implementation

        public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
        {
            var logEventsSummary = _mHealthDataProvider.GetLogEventsSummary();

            // Each level key is converted with TypeConverter.Convert; ToDictionary throws if two
            // source levels convert to the same level.
            return logEventsSummary
                    .Select(pair => new KeyValuePair<LogEventLevel, uint>(TypeConverter.Convert(pair.Key), pair.Value))
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
        }
        #endregion

        #region IPingService implementation

        /// <summary>
        /// Implemented explicitly, so it is reachable only through IPingService.
        /// </summary>
        void IPingService.Ping()
        {
            LogThis.Trace("Ping was received.");
        }

        #endregion

        #region Private Implementation

        /// <summary>
        /// Builds a new provider from the host parameters of the given operation context (the
        /// parameterless constructor's, which WCF uses).
        /// </summary>
        private static IHealthDataProvider GetHealthDataProvider(OperationContext operationContext)
        {
            var healthDataProvider = CustomServiceHostBase.GetParameters(operationContext, true).HealthDataProvider.Create();

            return healthDataProvider;
        }

        #endregion
    }
}
