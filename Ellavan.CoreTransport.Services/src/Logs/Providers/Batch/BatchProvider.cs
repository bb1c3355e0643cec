using System.Collections.Generic;

namespace Ellavan.CoreTransport.Services.Logs.Providers.Batch
{
    public abstract class BatchProvider<T> : IEnumerator<IBatchedResponse<T>>
    {
        private IEnumerator<T> _enumerator;
        private readonly int _batchSize;
        private IBatchedResponse<T> _current;

        protected BatchProvider(IEnumerator<T> enumerator, int batchSize = 1000)
        {
            _enumerator = enumerator;
            _batchSize = batchSize;
        }

        public void Dispose()
        {
            _enumerator?.Dispose();
            _enumerator = null;

            Current?.Data?.Clear();
            Current = null;
        }

        public bool MoveNext()
        {
            // Each call builds a new response, so a batch handed out earlier isn't changed by
            // later calls.
            Current = new BatchedResponse<T>();
            // The count is checked first so no item is pulled from the source and lost once the
            // batch is full; with 1000, the 1001st item waits for the next call.
            while (Current.Data.Count != _batchSize && _enumerator.MoveNext())
                Current.Data.Add(_enumerator.Current);
            // Only a full batch can have more behind it. No item is read ahead to tell, because
            // the source's cookie would then move past an item that this batch does not return.
            Current.MoreData = Current.Data.Count == _batchSize;
            // Returns false once the source yields nothing, although Current still holds the empty
            // batch.
            return Current.Data.Count > 0;
        }

        public void Reset()
        {
            _enumerator?.Reset();
        }

        public IBatchedResponse<T> Current
        {
            get
            {
                return _current;
            }
            private set
            {
                _current = value;
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }
    }
}
