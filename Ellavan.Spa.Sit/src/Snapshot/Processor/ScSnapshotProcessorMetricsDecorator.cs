/*
 * Wraps a site collection processor and passes Process straight through to it, while also holding
 * a metrics calculator and a consumer that receives the metrics the calculator produces.
 */
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.MetricCalculator;
using Ellavan.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Snapshot.Processor
{
    internal class ScSnapshotProcessorMetricsDecorator :
        ISiteCollectionSnapshotProcessor
    {
        private readonly ISiteCollectionSnapshotProcessor _processor;
        private readonly IPostSiteCollectionMetricsCalculators _metricsCalc;
        private readonly IDisposableConsumer<PostSiteCollectionMetrics> _metricsConsumer;

        private bool _processed;

        public ScSnapshotProcessorMetricsDecorator(
            ISiteCollectionSnapshotProcessor processor,
            IPostSiteCollectionMetricsCalculators metricsCalc,
            IDisposableConsumer<PostSiteCollectionMetrics> metricsConsumer)
        {
            _processor = processor;
            _metricsCalc = metricsCalc;
            _metricsConsumer = metricsConsumer;
        }

        public void Process(ISiteCollectionSnapshotReader scSnapshotReader)
        {
            // Only delegates; no metrics are computed or published here.
            _processor.Process(scSnapshotReader);
        }

        /// <summary>
        /// Disposes the calculator, so metrics should be published before this call.
        /// </summary>
        private void DisposeMetricCalculator()
        {
            _metricsCalc.Dispose();
        }

        /// <summary>
        /// Computes the post site collection metrics and puts the result into the consumer in one
        /// step.
        /// </summary>
        private void PublishMetrics()
        {
            _metricsConsumer.Put(_metricsCalc.Calculate());

        }
    }
}
