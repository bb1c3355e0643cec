/*
 * Assembles the risk assessment upload pipeline and supplies a status wrapper for upload failures.
 * GetProxyController creates one AutoResetEvent and hands the same instance to both the
 * RaServiceProxy and the RaServiceProxyController, so the two can signal each other through it.
 * The proxy gets two policies: one opens a service client, and one folds per-snapshot metrics into
 * a single RiskResultSet through AggregateRisks. The proxy is then wrapped in a
 * RaServiceProxyStateProcessor, which reads its retry timings from a settings provider that
 * prefers the common configuration over the passed defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.StatusStorage.Decorator;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal static class RaServiceProxyFactory
    {
        /// <summary>
        /// Read once, at type initialization; every message produced by GetRaServiceCommonStatus
        /// starts with this text.
        /// </summary>
        private static readonly string UploadFailedMessage =
            Ellavan.Spa.Common.Sit.Properties.Resources.RiskAssessmentMetricsUploadFailed;

        public static ICommonStatus GetRaServiceCommonStatus(ICommonStatus status)
        {
            // The two transforms are identical, and each prefixes the incoming message with the
            // upload-failure text and a line break, so "X" becomes UploadFailedMessage, newline,
            // "X". CommonStatusMessageDecorator decides which kind of message each one applies to.
            return new CommonStatusMessageDecorator(status,
                (Func<string, string>) (message => RaServiceProxyFactory.UploadFailedMessage + Environment.NewLine + message),
                (Func<string, string>) (message => RaServiceProxyFactory.UploadFailedMessage + Environment.NewLine + message));
        }

        public static RaServiceProxyController GetProxyController(string address, ContainerMetricsStorage storage,
            IProvider<CommonConfiguration> commonConfigurationProvider, IProvider<IStatusRegistrator> statusRegistrator,
            RiskAssessmentConfiguration configuration, Func<IDictionary<SnapshotKey, ISnapshotHolder>,
                    IDictionary<SnapshotKey, RiskResultSet>>
                snapshotRiskFactory, CancellationToken token)
        {
            // Created unsignalled, then passed to CreateProxy as the metrics-reach-timeout event
            // and also to the controller, so both hold the same object.
            var ct = new AutoResetEvent(false);
            // The inner calls run first: the proxy is built and wrapped by the state processor,
            // and the controller then receives that processor together with the same storage and
            // status registrator the proxy got.
            return new RaServiceProxyController(
                CreateStateProcessor(CreateProxy(address, storage, ct, statusRegistrator, token),
                    commonConfigurationProvider, configuration),
                storage, ct, statusRegistrator, CreateSnapshotRiskPolicy(snapshotRiskFactory));
        }

        /// <summary>
        /// Merges risks from all snapshots by Name, summing Value and MaxValue and keeping the
        /// latest CollectionTime seen. For two snapshots that each hold "A" with 2/10 and 3/5, the
        /// result has one "A" with 5/15. With no item metrics, or no risks in them, the returned
        /// set is empty.
        /// </summary>
        private static RiskResultSet AggregateRisks(ContainerMetrics metrics)
        {
            var risksByName = new Dictionary<string, RiskResult>();
            foreach (SerializableKeyValuePair<SnapshotKey, RiskResultSet> item in metrics.ItemMetrics)
            {
                foreach (RiskResult risk in item.Value.Risks)
                {
                    RiskResult total;
                    if (!risksByName.TryGetValue(risk.Name, out total))
                    {
                        total = new RiskResult(risk.Name);
                        risksByName.Add(risk.Name, total);
                    }

                    total.Value += risk.Value;
                    total.MaxValue += risk.MaxValue;
                    if (total.CollectionTime < risk.CollectionTime)
                    {
                        total.CollectionTime = risk.CollectionTime;
                    }
                }
            }

            // Only the merged RiskResult objects are kept, in Dictionary enumeration order, which
            // the code does not sort.
            return new RiskResultSet((IList<RiskResult>) (from i in (IEnumerable<KeyValuePair<string, RiskResult>>)
                                risksByName
                                select i.Value)
                            .ToList());
        }

        private static IRaServiceProxy CreateProxy(string address, ContainerMetricsStorage storage,
            AutoResetEvent metricsReachTimeoutEvent, IProvider<IStatusRegistrator> statusRegistrator,
            CancellationToken token)
        {
            return new RaServiceProxy(address, storage, metricsReachTimeoutEvent, CreateRequestProcessorPolicy(),
                CreateRiskAggregationPolicy(), statusRegistrator, token);
        }

        private static IRaServiceProxyStateProcessor<RaServiceProxyState, RaServiceProxyResult> CreateStateProcessor(
            IRaServiceProxy proxy,
            IProvider<CommonConfiguration> commonConfigurationProvider,
            RiskAssessmentConfiguration configuration)
        {
            return new RaServiceProxyStateProcessor(proxy,
                CreateProxySettingsProvider(commonConfigurationProvider, configuration.ProxySettings));
        }

        private static ICreationPolicy<IRequestProcessor> CreateRequestProcessorPolicy()
        {
            // The lambda opens a new client to the resource-held TCP address each time it is
            // invoked; it does not reuse one.
            return new CreationPolicyAdapter<IRequestProcessor>((Func<IRequestProcessor>) (() =>
                CServiceClient.OpenACService(Ellavan.Spa.Common.Sit.Properties.Resources
                    .RiskAssessmentInternalServiceTcpAddress)));
        }

        private static IContextCreationPolicy<RiskResultSet, ContainerMetrics> CreateRiskAggregationPolicy()
        {
            return
                new ContextCreationPolicyAdapter<RiskResultSet, ContainerMetrics>(
                    (Func<ContainerMetrics, RiskResultSet>) RaServiceProxyFactory.AggregateRisks);
        }

        /// <summary>
        /// The settings from the RiskAssessmentConfiguration argument act only as the fallback; the
        /// provider resolves settings anew on each Get.
        /// </summary>
        private static IProvider<RiskAssessmentProxySettings> CreateProxySettingsProvider(
            IProvider<CommonConfiguration> commonConfigurationProvider,
            RiskAssessmentProxySettings defaultSettings) =>
            (IProvider<RiskAssessmentProxySettings>) new RiskAssessmentProxySettingsProvider(commonConfigurationProvider, defaultSettings);

        private static IContextCreationPolicy<IDictionary<SnapshotKey, RiskResultSet>,
            IDictionary<SnapshotKey, ISnapshotHolder>> CreateSnapshotRiskPolicy(
            Func<IDictionary<SnapshotKey, ISnapshotHolder>, IDictionary<SnapshotKey, RiskResultSet>> factory)
        {
            return new ContextCreationPolicyAdapter<IDictionary<SnapshotKey, RiskResultSet>, IDictionary<SnapshotKey
                , ISnapshotHolder>>(factory);
        }
    }
}
