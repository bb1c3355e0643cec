/*
 * Fans one site collection snapshot reader out to several processors: the compositor base holds
 * the component array, and Process runs each component against the same reader.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Sit.Snapshot.Reader;

namespace Ellavan.Spa.Sit.Snapshot.Processor
{
    internal class ScSnapshotProcessorCompositor :
        Ellavan.Common.Sit.Compositor<ISiteCollectionSnapshotProcessor>,
        ISiteCollectionSnapshotProcessor
    {
        public ScSnapshotProcessorCompositor(ISiteCollectionSnapshotProcessor[] components)
            : base(components)
        {
        }

        public void Process(ISiteCollectionSnapshotReader scSnapshotReader)
        {
            ExecuteActionForAllComponents((processor) => processor.Process(scSnapshotReader));
        }
    }
}
