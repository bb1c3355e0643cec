/*
 * Reads a line-based text source one line at a time and turns each line into a T with a
 * caller-supplied function, acting as an IEnumerator<T>. The TextReader comes from the creation
 * policy and is opened lazily on the first MoveNext. It is disposed at end of input, on Reset and
 * on Dispose, so a MoveNext after Reset asks the policy for a new reader. A small state machine
 * decides when Current may be read, and a disposed flag makes every member except Dispose throw
 * afterwards.
 */
using Common.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.Spa.Common.Sit.Snapshot.CSV
{
    internal class CsvFileReader<T> : IEnumerator<T>
    {
        private readonly Func<string, T> _transformer;
        private readonly ICreationPolicy<TextReader> _creationPolicy;
        private T _current;

        private bool _disposed;
        
        public CsvFileReader(Func<string, T> transformer, ICreationPolicy<TextReader> creationPolicy)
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

        /// <summary>
        /// Initial is the state before the first read and after Reset, Valid follows a successful
        /// conversion, Invalid follows a conversion that threw, and End follows a null line.
        /// </summary>
        enum State
        {
            Initial,
            Valid,
            Invalid,
            End
        }

        private State _state = State.Initial;

        public T Current
        {
            get
            {
                CheckNotDisposed();

                // Current throws in the Initial, Invalid and End states, so a default or
                // half-built value is never handed out.
                if (_state != State.Valid)
                {
                    throw new InvalidOperationException();
                }

                return _current;
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            CheckNotDisposed();

            // End is sticky until Reset. Without this check, CreateReader would ask the policy for
            // a new reader after the old one was destroyed, and enumeration would start over.
            if (_state == State.End)
            {
                return false;
            }

            // Cleared before reading so that a failed conversion or end of input leaves no value
            // from the previous line behind.
            ClearCurrent();

            var line = CreateReader().ReadLine();
           
            if (line == null)
            {
                // The reader is released as soon as input runs out, not only on Dispose.
                DestroyReader();
                
                _state = State.End;

                return false;
            }

            try
            {
                _current = _transformer(line);
                _state  = State.Valid;
                return true;
            }
            catch(Exception)
            {
                // The reader stays open, so a further MoveNext continues with the line after the
                // one that failed.
                _state = State.Invalid;
                throw;
            }
        }

        private TextReader _textReader;
        public void Reset()
        {
            CheckNotDisposed();
            
            // Closing the reader here means the next MoveNext gets a fresh one from the creation
            // policy.
            DestroyReader();
            ClearCurrent();

            _state = State.Initial;
        }

        public void Dispose()
        {
            // Dispose is idempotent, and after it, MoveNext, Reset and Current throw
            // ObjectDisposedException.
            if (_disposed)
            {
                return;
            }

            DestroyReader();
            ClearCurrent();

            _disposed = true;
        }

        private TextReader CreateReader()
        {
            if (_textReader == null)
            {
                _textReader = _creationPolicy.Create();
            }

            return _textReader;
        }

        private void DestroyReader()
        {
            if (_textReader != null)
            {
                _textReader.Dispose();
                _textReader = null;
            }
        }

        private void ClearCurrent()
        {
            _current = default(T);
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
