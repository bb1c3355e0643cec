/*
 * Writes items as lines of text, one WriteLine per item, using a caller-supplied conversion. The
 * TextWriter is created from the creation policy by the first Put of either kind, even one given
 * an empty collection. That writer is reused for every later Put and is disposed only by Dispose.
 * A consumer that never receives a Put therefore never asks the policy for a writer.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Data;
using System.Security.Principal;
using Ellavan.Spa.Common.Impersonation;

namespace Ellavan.Spa.Common.Sit.Snapshot.CSV
{
    internal class CsvFileWriter<T> : IDisposableConsumer<T>
    {
        private readonly Func<T, string> _transformer;
        private readonly ICreationPolicy<TextWriter> _creationPolicy;
        
        private bool _disposed;

        public CsvFileWriter(Func<T, string> transformer, ICreationPolicy<TextWriter> creationPolicy)
        {
            if (transformer == null)
            {
                throw new ArgumentNullException("transformer");
            }
            
            if (creationPolicy == null)
            {
                throw new ArgumentNullException("creationPolicy");
            }

            _transformer = transformer;
            _creationPolicy = creationPolicy;
        }

        public void Put(T item)
        {
            CheckNotDisposed();

            DoPut(item);
        }

        private void DoPut(T item)
        {
            // Lazy creation: the first call opens the writer and later calls reuse it.
            var textWriter = CreateWriter();

            textWriter.WriteLine(_transformer(item));
        }

        public void Put(IEnumerable<T> itemCollection)
        {
            CheckNotDisposed();

            DoPut(itemCollection);
        }

        private void DoPut(IEnumerable<T> itemCollection)
        {
            // The writer is created before the loop, so an empty collection still creates it.
            var textWriter = CreateWriter();

            // If the conversion throws partway through, the lines already passed to the writer
            // stay written and the rest of the collection is skipped.
            foreach (var item in itemCollection)
            {
                textWriter.WriteLine(_transformer(item));
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Closing the writer here is what flushes buffered lines to their target. After this,
            // Put throws ObjectDisposedException.
            DestroyWriter();

            _disposed = true;
        }

        private TextWriter _textWriter;

        private TextWriter CreateWriter()
        {
            if (_textWriter == null)
            {
                _textWriter = _creationPolicy.Create();
            }

            return _textWriter;
        }

        private void DestroyWriter()
        {
            if (_textWriter != null)
            {
                _textWriter.Dispose();
                _textWriter = null;
            }
        }

        private void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }
    }
}
