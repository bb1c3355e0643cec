// Written from its callers (170 InstanceHostFactory builds one per instance with these eleven
// arguments; 170 InstanceConfigurationSynchronizer locks it, checks IsOpened and reopens it;
// ConfigurationSyncHost closes the hosts) and from its on-premises twin (172 ServiceHostProxy):
// missing from the tree. The SharePoint Online host behind it is not rebuilt here: the proxy keeps
// the instance's configuration and open state, and locks with the lock object it is handed. No
// change summary report task manager is built, so GetTaskManager returns null.
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.UserAgent.Interfaces;

namespace Ellavan.O365.Spa.Core.Instance
{
    public sealed class ServiceHostProxy : IInstanceHost
    {
        private readonly InstanceConfiguration _configuration;
        private readonly IHostConfigurationManager<HostItemKey, InstanceConfiguration> _hostConfigurationManager;
        private readonly ILockPolicy _lock;
        private volatile bool _opened;
        private bool _disposed;

        public ServiceHostProxy(InstanceConfiguration configuration,
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager,
            ILockPolicy lockObject, ILockPolicy defaultLockPolicy, ICreationPolicy<IManagedObjectNode> objectPolicy,
            IUserAgentProcessor<string> userAgentProcessor, IOmitHolder<SpDocumentOmitList> omitHolder, ISpSourceHolder spSourceHolder,
            ICreationPolicy<IAuditRecordClassifier> auditRecordClassifierFactory, Func<IHealthDataProvider, bool> performanceCounterFactory,
            ICreationPolicy<IEventLogWriter> eventLoggerFactory)
        {
            _configuration = Throw.IfNullElseReturn(configuration, nameof(configuration));
            _hostConfigurationManager = Throw.IfNullElseReturn(hostConfigurationManager, nameof(hostConfigurationManager));
            _lock = Throw.IfNullElseReturn(lockObject, nameof(lockObject));
        }

        public void Lock() => _lock.Lock();

        public void Unlock() => _lock.Unlock();

        public void Open()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(ServiceHostProxy));
            _opened = true;
        }

        public void Close(TimeSpan timeout)
        {
            _opened = false;
        }

        public bool IsOpened() => _opened;

        public IBackgroundTaskManager<ChangeSummaryReportParameters, HashSet<LogEventLevel>> GetTaskManager() => null;

        public void Dispose()
        {
            _opened = false;
            _disposed = true;
        }
    }
}
