namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    using System.Collections;
    using System.Collections.Generic;
    using Ellavan.ADA.ExchangeServer;
    using Ellavan.Common.StateInTimeUpload;

    /// <summary>
    /// Adapts an enumerator of Exchange objects into upload records, converting each element only
    /// when Current is read.
    /// </summary>
    internal class SnapshotEnumerator<T> : IEnumerator<IConfRepObject> where T : PSExchangeObject
    {
        readonly ISnapshotToDbProcessor _processor;
        readonly IEnumerator<T> _enumerator;

        public SnapshotEnumerator(ISnapshotToDbProcessor xmlToDB, IEnumerator<T> enumerator)
        {
            this._processor = xmlToDB;
            this._enumerator = enumerator;
        }

        /// <summary>Advances the enumerator to the next element of the collection.</summary>
        /// <returns>true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.</returns>
        /// <exception cref="T:System.InvalidOperationException">The collection was modified after the enumerator was created.</exception>
        public bool MoveNext()
        {
            return _enumerator.MoveNext();
        }

        public void Reset()
        {
            _enumerator.Reset();
        }

        object IEnumerator.Current
        {
            get { return this.Current; }
        }

        /// <summary>
        /// A null source element stays null; anything else is passed to the processor on every
        /// read, so reading Current twice converts twice.
        /// </summary>
        public IConfRepObject Current
        {
            get
            {
                return _enumerator.Current == null
                    ? null
                    : _processor.Create(_enumerator.Current);
            }
        }

        /// <summary>
        /// Nothing is released here, and the wrapped enumerator is not disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
