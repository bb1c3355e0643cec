namespace SCMLib.Streams.Util
{
    using System.Collections.Generic;

    /// <summary>
    /// Представляет собой множество, используя в качестве вспомогательной структуры данных стоварь.
    /// </summary>
    /// <typeparam name="T">Любой обьект, значение которого может использоваться как хэшкод. Необходимо добавить интерфейс IEqualityComparer.</typeparam>
    [System.Obsolete("Replace to System.Collections.Generic.HashSet<T>", false)]
    public class HashSet20<T>
    {
        /// <summary>
        /// Each item maps to itself, so Get can return the stored instance that equals a lookup
        /// key.
        /// </summary>
        private Dictionary<T, T> table = new Dictionary<T, T>();

        public HashSet20()
        {
        }

        public HashSet20(IEqualityComparer<T> comparer)
        {
            this.table = new Dictionary<T, T>(comparer);
        }

        /// <summary>
        /// Возвращает количество элементов в множестве.
        /// </summary>
        public int Count
        {
            get
            {
                return this.table.Keys.Count;
            }
        }

        /// <summary>
        /// Возвращает список ключей
        /// </summary>
        public ICollection<T> Keys
        {
            get
            {
                return this.table.Keys;
            }
        }

        protected Dictionary<T, T> Table
        {
            get
            {
                return this.table;
            }
        }

        /// <summary>
        /// Добавляет элемент в множество.
        /// </summary>
        /// <param name="value">Добавлемый элемент.</param>
        public void Put(T value)
        {
            // Keeps the instance already stored; Replace is the way to overwrite it.
            if (!this.table.ContainsKey(value))
            {
                this.table[value] = value;
            }
        }

        /// <summary>
        /// Добавляет в множество каждый элемент из перебираемого набора.
        /// </summary>
        /// <param name="valueList">Множество, содержащее добавляемые элементы.</param>
        public void Put(IEnumerable<T> valueList)
        {
            if (valueList == null)
            {
                throw new System.ArgumentNullException(y.di(-1392327952));
            }

            foreach (T t in valueList)
            {
                this.Put(t);
            }
        }

        /// <summary>
        /// Добавляет элемент в множество заменяя уже находящийся там.
        /// </summary>
        public void Replace(T value)
        {
            // Removing first makes the new instance the stored one, so later Get calls return it
            // and not an earlier equal instance.
            bool removed = this.table.Remove(value);
            this.table[value] = value;
        }

        /// <summary>
        /// Добавляет в множество каждый элемент из перебираемого набора.
        /// Если такой элемент присутствует в множестве, то он заменяется.
        /// </summary>
        /// <param name="valueList">Множество, содержащее добавляемые элементы.</param>
        public void Replace(IEnumerable<T> valueList)
        {
            if (valueList == null)
            {
                throw new System.ArgumentNullException(y.di(-1392327939));
            }

            foreach (T t in valueList)
            {
                this.Replace(t);
            }
        }

        /// <summary>
        /// Проверяет присутствует ли в множестве элемент.
        /// </summary>
        public bool Contains(T value)
        {
            T result = default(T);
            return this.table.TryGetValue(value, out result);
        }

        /// <summary>
        /// Возвращает элемент, используя указанный в качестве параметра ключ.
        /// </summary>
        public T Get(T key)
        {
            // Returns default(T) when the key is absent, so for a reference type a null result
            // cannot be told apart from a stored item without Contains.
            T result = default(T);
            this.table.TryGetValue(key, out result);
            return result;
        }

        /// <summary>
        /// Очистить множество содержащее элементы.
        /// </summary>
        public void Clear()
        {
            this.table.Clear();
        }

        /// <summary>
        /// Equality as sets: equal counts plus every item of other being contained here, checked
        /// with this set's comparer.
        /// </summary>
        public bool CompareTo(HashSet20<T> other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Count != other.Count)
            {
                return false;
            }

            T value = default(T);
            foreach (T item in other.Keys)
            {
                value = item;
                if (!this.Contains(value))
                {
                    return false;
                }
            }

            return true;
        }

        public void Remove(T t)
        {
            bool r = this.table.Remove(t);
        }
    }
}
