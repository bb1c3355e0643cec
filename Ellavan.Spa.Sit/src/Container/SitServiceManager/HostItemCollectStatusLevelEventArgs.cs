/*
 * Event data that pairs one host item key with a log event level describing its collection status.
 * Both values are set in the constructor and exposed only for reading.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.Container.SitServiceManager
{
    internal class HostItemCollectStatusLevelEventArgs : EventArgs
    {
        private readonly HostItemKey _instanceKey;
        private readonly LogEventLevel _collectStatusLevel;

        public HostItemCollectStatusLevelEventArgs(HostItemKey instanceKey, LogEventLevel collectStatusLevel)
        {
            _instanceKey = instanceKey;
            _collectStatusLevel = collectStatusLevel;
        }

        public HostItemKey InstanceKey => _instanceKey;
        /// <summary>
        /// The level has the LogEventLevel type and is returned exactly as it was passed in.
        /// </summary>
        public LogEventLevel CollectStatusLevel => _collectStatusLevel;
    }
}
