/*
 * Wraps another Level consumer and forwards a Level only the first time its Id appears, so
 * duplicates by Id are dropped across single and batch Put calls; Dispose passes straight to the
 * wrapped consumer.
 */
using System.Collections.Generic;

using Ellavan.Spa.Common;

using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal class DisposableConsumerLevelDistinctDecorator : IDisposableConsumer<Level>
    {
        /// <summary>
        /// Ids already forwarded; it lives as long as the decorator, so Ids 5, 7, 5 sent over
        /// several Put calls forward only 5 and 7.
        /// </summary>
        private HashSet<int> _iDs;
        private IDisposableConsumer<Level> _disposableConsumer;
        public DisposableConsumerLevelDistinctDecorator(IDisposableConsumer<Level> disposableConsumer) : this()
        {
            _disposableConsumer = disposableConsumer.IfNullElseReturn(nameof(disposableConsumer));
        }

        /// <summary>
        /// Runs first through this(), so the set exists before any Put.
        /// </summary>
        private DisposableConsumerLevelDistinctDecorator()
        {
            _iDs = new HashSet<int>();
        }

        public void Put(Level itemToWrite)
        {
            WriteIfMissing(itemToWrite);
        }

        public void Put(IEnumerable<Level> items)
        {
            foreach (var level in items)
            {
                WriteIfMissing(level);
            }
        }

        private void WriteIfMissing(Level item)
        {
            if (_iDs.Contains(item.Id) == false)
            {
                _disposableConsumer.Put(item);

                // The Id is added only after the inner Put returns, so an item whose write throws
                // is not marked as seen.
                _iDs.Add(item.Id);
            }
        }
        
        public void Dispose()
        {
            _disposableConsumer.Dispose();
        }
    }
}
