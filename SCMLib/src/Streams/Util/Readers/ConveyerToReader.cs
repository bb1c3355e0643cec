/*
 * Adapts an input provider to an enumerable. Each enumeration opens a fresh conveyer from the
 * provider and reads it until Read returns null, which ends the sequence, so null items cannot
 * pass through as data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.Streams.Util.Readers {
    public class ConveyerToReader<T> : IReader<T> {
        IInputProvider<T> input;

        public ConveyerToReader(IInputProvider<T> input) {
            this.input = input;
        }

        public IEnumerator<T> GetEnumerator() {
            return new ReaderEnumerator(input.CreateInput());
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return (GetEnumerator());
        }

        private sealed class ReaderEnumerator : IEnumerator<T> {
            IDisposableInputConveyer<T> input;
            T current;

            public ReaderEnumerator(IDisposableInputConveyer<T> input) {
                this.input = input;
            }

            public T Current { get { return (current); } }

            object IEnumerator.Current { get { return (current); } }

            /// <summary>
            /// Current keeps its last value once the conveyer is exhausted.
            /// </summary>
            public bool MoveNext() {
                T item = input.Read();
                if (item != null) {
                    current = item;
                    return (true);
                }
                return (false);
            }

            /// <summary>
            /// Reset does nothing; to start over, call GetEnumerator again to get a new conveyer.
            /// </summary>
            public void Reset() { }

            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Disposing the enumerator disposes the conveyer it opened.
            /// </summary>
            protected void Dispose(bool cleanup) {
                if (cleanup) {
                    input.Dispose();
                }
            }
        }
    }
}
