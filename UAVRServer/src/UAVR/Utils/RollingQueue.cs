// Missing from the tree: written from its caller (InstallationInfo).
using System.Collections;
using System.Collections.Generic;

namespace UAVR.Utils
{
    /// <summary>A queue that keeps the last items only: past its capacity the oldest item is dropped.</summary>
    public class RollingQueue<T> : IEnumerable<T>
    {
        readonly int capacity;
        readonly Queue<T> items = new Queue<T>();

        public RollingQueue(int capacity)
        {
            this.capacity = capacity;
        }

        public int Count => items.Count;

        public void Enqueue(T item)
        {
            items.Enqueue(item);
            while (items.Count > capacity)
                items.Dequeue();
        }

        public void Clear() => items.Clear();

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
