/*
 * Abstract base for a named index that maps keys to values. Subclasses supply Find, Contains and
 * Dispose, and the name is fixed when the object is built.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Services.Database
{
    public abstract class DatabaseIndex<TKey, TValue> : IDisposable
    {
        readonly string _name;

        public abstract IEnumerable<TValue> Find(TKey value);

        public abstract bool Contains(TKey value);

        public string Name
        {
            get { return _name; }
        }

        protected DatabaseIndex(string name)
        {
            _name = name;
        }

        public abstract void Dispose();
    }
}
