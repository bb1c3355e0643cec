namespace Ellavan.DDC.TransportApi
{
    using System;

    using Ellavan.CommonAPI.Interfaces;
    using Ellavan.CoreTransport.Services;
    using Ellavan.DDC.API;

    /// <summary>
    /// Does the work of IxdevoClassificationApiService's cycles: registers the transport service
    /// with the broker (under ServiceName) and keeps the taxonomy ids it answers with current.
    /// Dispose releases what one cycle cached; the worker is used again afterwards. Stop
    /// unregisters the service.
    /// </summary>
    internal sealed class MaintenanceWorker : IDisposable
    {
        /// <summary>
        /// The broker name; the service's settings in the config store stand under the same name.
        /// </summary>
        public const string ServiceName = "IxdevoClassificationApiService";

        private readonly ILogWriter _log;
        private readonly TaxonomyStore _taxonomyStore = new TaxonomyStore();
        private readonly TaxonomyIdMap _taxonomyIds;
        private readonly object _sync = new object();
        private TransportService _service;
        private bool _stopped;

        public MaintenanceWorker(ILogWriter log)
        {
            _log = log;
            _taxonomyIds = new TaxonomyIdMap(new TaxonomyCache(), _taxonomyStore);
        }

        /// <summary>
        /// Registers the transport service the first time; later calls leave it as it is.
        /// </summary>
        public void RefreshFARReport()
        {
            lock (_sync)
            {
                if (_service != null || _stopped)
                    return;
                _service = new TransportService(new DataCommandHandlerCreator(CreateDataReader, _taxonomyStore, _taxonomyIds, _log, _taxonomyIds));
                _service.Start();
                _log.TraceInformation("IXDEVO Classification Transport registered as " + ServiceName);
            }
        }

        /// <summary>
        /// Reloads the taxonomy id maps from the config store and numbers new taxonomies.
        /// </summary>
        public void RefreshScanInfo()
        {
            _taxonomyIds.Refresh();
        }

        public void Stop()
        {
            lock (_sync)
            {
                _stopped = true;
                _service?.Dispose();
                _service = null;
            }
        }

        public void Dispose()
        {
            _taxonomyStore.Dispose();
        }

        /// <summary>
        /// Each command gets a reader made from the API endpoint settings as they stand now.
        /// </summary>
        private IIxdevoApiDataReader CreateDataReader()
        {
            var connection = new ApiSettingsReader().Read().ApiConnection;
            return new ApiAccessor(connection.Host, connection.UserName, connection.Password, _log);
        }

        private sealed class ApiSettingsReader : DataClassificationApiSettingsReader
        {
        }

        private sealed class TransportService : CoreServiceBase
        {
            public TransportService(Ellavan.Common.Messaging.CommandHandlerCreator creator)
                : base(ServiceName, creator)
            {
            }
        }
    }
}
