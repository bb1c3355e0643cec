/*
 * Output conveyer that adds each written item to the supplied collection; Flush and Reset do
 * nothing because nothing is buffered.
 */
using System.Collections.Generic;

namespace SCMLib.Streams.Util.Writers {
    public class CollectionOutput<T> : IOutputConveyer<T> {
        ICollection<T> collection;

        public CollectionOutput(ICollection<T> output) {
            this.collection = output;
        }

        public void Write(T t) {
            collection.Add(t);
        }

        public void Flush() { }

        public void Reset() { }
    }
}
