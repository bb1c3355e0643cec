/*
 * Adapts an enumerable to an input provider. Each CreateInput takes a new enumerator, and Read
 * steps it once per call, returning default(T) at the end, which ConveyerToReader treats as the
 * end marker.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.Streams.Util.Readers {
    public class ReaderToConveyer<T> : IInputProvider<T> {
        IEnumerable<T> enumerable;

        public ReaderToConveyer(IEnumerable<T> input) {
            if (input == null) {
                throw new ArgumentNullException("input");
            }
            this.enumerable = input;
        }

        public IDisposableInputConveyer<T> CreateInput() {
            return new ReaderConveyer(enumerable.GetEnumerator());
        }

        private sealed class ReaderConveyer : DisposableInputConveyer<T> {
            IEnumerator<T> enumerator;

            public ReaderConveyer(IEnumerator<T> enumerator) {
                if (enumerator == null) {
                    throw new ArgumentNullException("enumerator");
                }
                this.enumerator = enumerator;
            }

            /// <summary>
            /// A default value inside the sequence looks the same as the end, so readers stop at
            /// the first null item.
            /// </summary>
            public override T Read() {
                if (enumerator.MoveNext()) {
                    return enumerator.Current;
                }
                return default(T);
            }

            /// <summary>
            /// Disposes the enumerator taken in CreateInput.
            /// </summary>
            protected override void Dispose(bool cleanup) {
                if (cleanup) {
                    if (enumerator != null) {
                        enumerator.Dispose();
                    }
                }
            }
        }
    }
}
