/*
 * Reloads CPU throttling settings as an operation. Each run reads the current settings from the
 * provider, hands them to the throttling service, then starts that service. Both dependencies are
 * null-checked in the constructor, and the log, key and attempt storage go to
 * OperationServiceCore.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Common
{
    public class RefreshCpuThrottlerSettingsService : OperationServiceCore
    {
        readonly ICpuThrottlingService _cpuThrottlingService;
        readonly IProvider<CpuThrottlingSettings> _cpuThrottlingSettingsProvider;

        public RefreshCpuThrottlerSettingsService(
            ICpuThrottlingService throttler,
            IProvider<CpuThrottlingSettings> cpuThrottlingSettingsProvider,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            _cpuThrottlingService = throttler ?? throw new ArgumentNullException("throttler");
            _cpuThrottlingSettingsProvider = cpuThrottlingSettingsProvider ?? throw new ArgumentNullException("cpuThrottlingSettingsProvider");
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            // The cancellation token is not consulted anywhere in this method.
            CpuThrottlingSettings newSettings = _cpuThrottlingSettingsProvider.Get();

            // Put comes before Start in every run, so the service is started only after it has
            // been given the newly read settings.
            _cpuThrottlingService.Put(newSettings);
            _cpuThrottlingService.Start();
        }
    }
}
