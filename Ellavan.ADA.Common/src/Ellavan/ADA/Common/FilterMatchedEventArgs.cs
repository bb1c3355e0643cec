/*
 * Event arguments carrying one item of any type, set once in the constructor and exposed read-only
 * through Item.
 */
using System;

namespace Ellavan.ADA.Common 
{
    public class FilterMatchedEventArgs<T> : EventArgs
    {
        private readonly T _item;
        public FilterMatchedEventArgs(T item)
        {
            _item = item;
        }

        public T Item
        {
            get
            {
                return _item;
            }
        }
    }
}
