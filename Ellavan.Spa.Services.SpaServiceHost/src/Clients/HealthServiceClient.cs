/*
 * Forwards health-service calls to the inherited Channel: the log-event summary comes back as a
 * count per LogEventLevel.
 */
using System.Collections.Generic;

using Common.Logging;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients {
    internal class HealthServiceClient : ClientBaseEx<IHealthService>, IHealthService {
        /// <summary>The endpoint comes from the instance program's configuration file (ServiceClientFactory).</summary>
        public HealthServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

		public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
		{
			return Channel.GetLogEventsSummary();
		}

		private static readonly ILog LOG = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Explicit IPingService implementation; the trace entry is written only once Channel.Ping
		/// returns without throwing.
		/// </summary>
		void IPingService.Ping()
		{
			Channel.Ping();
			LOG.Trace( "Ping" );
		}
	}
}
