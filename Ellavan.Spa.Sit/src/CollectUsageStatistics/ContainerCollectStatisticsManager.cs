/*
 * Collects usage statistics for a set of host items and sends them on. UpdateConfiguration
 * reconciles the tracked set `_итемы` with a new key list and collects at once for each newly
 * accepted key. CollectStatistics runs a collection for every tracked key. Both take the same
 * lock, so they never overlap. For each item, a service context is created with retries,
 * collection is started, the result is polled, stamped with the container id, converted to
 * SPAStatistics and sent. A failure for one item is logged and does not stop the others.
 */
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.UsageStatistics;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
// CancellationToken: aliased in GlobalUsings.cs (the Spa token is System.Threading's here).

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    internal class ContainerCollectStatisticsManager : ICollectStatisticsManager
    {
        readonly ILog _logger = LogManager.GetCurrentClassLogger();

        readonly IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> _requestContext;
        readonly Guid _serviceId;
        readonly ILockPolicy _lockPolicy;
        /// <summary>
        /// Keys currently tracked. Membership here and in the incoming list uses HostItemKey's
        /// Equals and GetHashCode; the set is read and changed only inside the locked public
        /// methods.
        /// </summary>
        readonly HashSet<HostItemKey> _итемы;
        readonly StatisticsSender<SPAStatistics> _statisticsSender;
        readonly SPAStatisticsConverter _statisticsConverter;
        /// <summary>
        /// Filter applied when a key first appears. Rejected keys are not stored, so they are
        /// tested again on every update.
        /// </summary>
        readonly Func<HostItemKey, bool> _shouldCollectStatistics;

        public ContainerCollectStatisticsManager(
            Guid guid,
            IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> requestContext,
            Func<HostItemKey, bool> shouldCollectStatistics)
        {
            _requestContext = Throw.IfNullElseReturn(requestContext, nameof(requestContext));
            _serviceId = Throw.IfNullElseReturn(guid, nameof(guid));
            _shouldCollectStatistics = Throw.IfNullElseReturn(shouldCollectStatistics, nameof(shouldCollectStatistics));
            _statisticsSender = new StatisticsSender<SPAStatistics>(guid);
            _statisticsConverter = new SPAStatisticsConverter();
            _lockPolicy = new MonitorResourceLock();
            _итемы = new HashSet<HostItemKey>();
        }

        /// <summary>
        /// Polling and retry intervals: with 360 tries each, the waits add up to about one hour.
        /// </summary>
        static readonly TimeSpan _collectWaitTimeOut = TimeSpan.FromSeconds(10);
        static readonly TimeSpan _waitTimeOut = TimeSpan.FromSeconds(10);

        public void CollectStatistics(CancellationToken cancellationToken)
        {
            using (new AutoLock(_lockPolicy))
            {
                _collectStatistics(_итемы, cancellationToken);
            }
        }

        public void UpdateConfiguration(ICollection<HostItemKey> response, CancellationToken cancellationToken)
        {
            using (new AutoLock(_lockPolicy))
            {
                _updateConfiguration(response, cancellationToken);
            }
        }

        void _updateConfiguration(ICollection<HostItemKey> запросы, CancellationToken cancellationToken)
        {
            _add(запросы, cancellationToken);
            _remove(запросы);
        }

        void _add(ICollection<HostItemKey> запросы, CancellationToken cancellationToken)
        {
            foreach (var запрос in запросы)
            {
                // Keys already tracked are skipped, so an update collects only for keys that are
                // new to the set.
                if (_итемы.Contains(запрос))
                    continue;
                if (_shouldCollectStatistics(запрос))
                {
                    _итемы.Add(запрос);
                    // Collection runs synchronously inside the caller's lock, so a slow item
                    // delays the rest of the update and any waiting CollectStatistics call.
                    _collectStatistics(запрос, cancellationToken);
                }
            }
        }

        void _remove(ICollection<HostItemKey> запросы)
        {
            // Iterates over a copy, because removing from a HashSet while enumerating it throws
            // InvalidOperationException.
            foreach (var tmp in _итемы.ToList())
            {
                if (!запросы.Contains(tmp))
                    _итемы.Remove(tmp);
            }
        }

        void _collectStatistics(ICollection<HostItemKey> запросы, CancellationToken cancellationToken)
        {
            HostItemKey запрос = null;
            _logger.Info($"Collect statistics for service {_serviceId}. Found {запросы.Count} items for collecting statistics");
            foreach (var tmp in запросы)
            {
                запрос = tmp;
                _collectStatistics(запрос, cancellationToken);
            }
            _logger.Trace($"Collect statistics for service {_serviceId} completed.");
        }

        void _collectStatistics(HostItemKey запрос, CancellationToken cancellationToken)
        {
            try
            {
                _logger.Trace($"Try to collect statistics for item with id {запрос.ItemId}");

                try
                {
                    IStatisticsCollectorService service;

                    using (var auditService = _createServiceContext(запрос, cancellationToken))
                    {
                        service = auditService.Get();

                        // ItemId must be a Guid string; a FormatException here is caught and
                        // logged by the outer handler.
                        var itemId = new Guid(запрос.ItemId);
                        service.StartCollect(itemId);
                        _sendStatistics(запрос, service, _statisticsConverter, _statisticsSender, cancellationToken);
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    // These three failures are rethrown as OperationCanceledException with a
                    // fuller message, but the outer catch below still logs and swallows them.
                    throw new OperationCanceledException($"Collect statistics task was cancelled{Environment.NewLine}{ex.Message}");
                }
                catch (KeyNotFoundException ex)
                {
                    throw new OperationCanceledException($"Collect statistics task not found{Environment.NewLine}{ex.Message}");
                }
                catch (PingServiceFailedException ex)
                {
                    throw new OperationCanceledException($"Collect statistics task was canceled by timeout of ping service{Environment.NewLine}{ex.Message}");
                }

                _logger.Info($"Collect statistics for item with id {запрос.ItemId} completed.");

            }
            catch (Exception exception)
            {
                // Every exception ends here, including cancellation from the waits in the helpers.
                // A cancel is therefore logged per item instead of ending the loop over the
                // remaining items.
                _logger.Error($"Failed collected statistics for container: {запрос.ContainerId} and for itemId: {запрос.ItemId}", exception);
            }
        }

        CustomResourceWrapper<IStatisticsCollectorService> _createServiceContext(HostItemKey запрос, CancellationToken cancellationToken)
        {
            var tryCount = 0;
            Exception lastException = null;
            CustomResourceWrapper<IStatisticsCollectorService> result = null;
            while (true)
            {
                try
                {
                    var service = _requestContext.Create(запрос);
                    result = service;
                    break;
                }
                catch (Exception e)
                {
                    tryCount++;
                    // Each failed Create is retried after a wait. The 360th failure rethrows the
                    // original exception, about an hour at 10 seconds per wait; earlier exceptions
                    // are only traced.
                    if (tryCount >= 360) // 1 hour
                        throw;

                    lastException = e;
                    _logger.Trace($"Ping service timeout. {lastException}");
                }
                // Waits 10 seconds, or less if the token is cancelled, then throws
                // OperationCanceledException if it was.
                WaitHandle.WaitAny(new[] { cancellationToken.WaitHandle }, _waitTimeOut);
                cancellationToken.ThrowIfCancellationRequested();
            }

            return result;
        }

        void _sendStatistics(
            HostItemKey запрос,
            IStatisticsCollectorService service,
            IConverter<SPAUsageStatistics, SPAStatistics> convertor,
            StatisticsSender<SPAStatistics> sender,
            CancellationToken cancellationToken)
        {
            // Polls until the service has results. ContainerId is then overwritten with the key's
            // value, which the converter turns into ManagedObject.
            var statistics = _collect(service, new Guid(запрос.ItemId), cancellationToken);
            statistics.ContainerId = запрос.ContainerId;
            sender.Send(convertor.Convert(statistics));
        }

        SPAUsageStatistics _collect(
            IStatisticsCollectorService service,
            Guid itemId,
            CancellationToken cancellationToken)
        {
            var result = default(SPAUsageStatistics);
            var tryCount = 0;
            // Results are checked before the first wait. The TimeoutException comes on the 360th
            // failed check, after 359 waits of up to 10 seconds.
            while (!service.TryGetCollectedStatistics(itemId, out result))
            {
                tryCount++;
                if (tryCount == 360)// 1 hour
                    throw new TimeoutException("Cannot get collected statistics for object " + itemId.ToString());
                WaitHandle.WaitAny(new[] { cancellationToken.WaitHandle }, _collectWaitTimeOut);
                // On cancel, the service is told to stop collecting this item before the
                // cancellation exception leaves.
                if (cancellationToken.IsCancellationRequested)
                    service.CancelCollect(itemId);
                cancellationToken.ThrowIfCancellationRequested();
            }
            return result;
        }
    }
}
