/*
 * Base for snapshot processors: Process runs the subclass's ProcessCore and then flags the
 * instance as processed, so derived getters can call ThrowIfNotProcessed to reject reads made
 * before processing.
 */
using System;

namespace Ellavan.Spa.Sit.Snapshot.Processor
{
    internal abstract class SnapshotProcessor<T> : ISnapshotProcessor<T>
    {
        bool _processed = false;

        protected bool Processed
        {
            get => _processed;
            set => _processed = value;
        }

        public void Process(T snapshotReader)
        {
            // If ProcessCore throws, the flag stays false.
            ProcessCore(snapshotReader);
            SetProcessed();
        }

        protected abstract void ProcessCore(T snapshot);

        protected void ThrowIfNotProcessed()
        {
            if (!Processed)
            {
                throw new InvalidOperationException("Calculation is not started yet");
            }
        }

        private void SetProcessed()
        {
            Processed = true;
        }
    }
}
