/*
 * Client for the state-in-time service. Each interface method forwards to the channel from
 * ClientBaseEx and returns the remote result unchanged, with no local checks or retries. The
 * endpoint is taken from the configuration passed to the constructor.
 */
using System.Collections.Generic;

using Common.Logging;

using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Services.SpaServiceHost.Clients;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    internal class StateInTimeServiceClient : Ellavan.Spa.Common.Services.ClientBaseEx<Ellavan.Spa.Services.Interfaces.IStateInTimeService>
        , Ellavan.Spa.Services.Interfaces.IStateInTimeService
        , IPingService
    {
        /// <summary>The endpoint comes from the instance program's configuration file (ServiceClientFactory).</summary>
        public StateInTimeServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Implemented explicitly, so it is callable only through IPingService. The channel is cast
        /// to IPingService, which throws InvalidCastException if the channel object does not
        /// implement that interface.
        /// </summary>
        void IPingService.Ping()
        {
            ((IPingService)this.Channel).Ping();
        }

        public LogEventLevel GetCollectStatusLevel()
        {
            LogEventLevel result = this.Channel.GetCollectStatusLevel();

            return result;
        }

        public List<string> GetAvailableSnapshots()
        {
            List<string> result = this.Channel.GetAvailableSnapshots();

            return result;
        }

        public InstanceTaskStates GetTaskState()
        {
            InstanceTaskStates result = this.Channel.GetTaskState();

            return result;
        }

        /// <summary>
        /// The bool comes from the remote side as is. This method adds no local meaning and does
        /// not check configuration for null.
        /// </summary>
        public bool StartCollect(SitConfiguration configuration)
        {
            bool result = this.Channel.StartCollect(configuration);

            return result;
        }

        public bool CancelCollect()
        {
            bool result = this.Channel.CancelCollect();

            return result;
        }
    }
}
