using System;
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.Streams.Util.Readers {
    /// <summary>
    /// Merges several input providers into one ordered stream by adapting each to a reader, merging
    /// them with ReaderMerger, and adapting the result back to a provider.
    /// </summary>
    public class ConveyerMerger<T> : IInputProvider<T> {
        IInputProvider<T> merger;

        public ConveyerMerger(ICollection<IInputProvider<T>> inputList, IComparer<T> comparer) {
            if (inputList == null) {
                throw new ArgumentNullException("inputList");
            }
            // Each input is wrapped lazily; no conveyer opens until the merged input is
            // enumerated.
            var list = new List<IReader<T>>();
            foreach (var input in inputList) {
                list.Add(new ConveyerToReader<T>(input));
            }
            this.merger = new ReaderToConveyer<T>(new ReaderMerger<T>(list, comparer));
        }

        public ConveyerMerger(ICollection<IInputProvider<T>> inputList) {
            if (inputList == null) {
                throw new ArgumentNullException("inputList");
            }
            var list = new List<IReader<T>>();
            foreach (var input in inputList) {
                list.Add(new ConveyerToReader<T>(input));
            }
            merger = new ReaderToConveyer<T>(new ReaderMerger<T>(list));
        }

        public IDisposableInputConveyer<T> CreateInput() {
            return merger.CreateInput();
        }
    }
}
