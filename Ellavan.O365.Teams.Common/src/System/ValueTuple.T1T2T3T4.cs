/*
 * A four-item value tuple with public mutable fields, plus equality and hashing by item.
 */
using System;
using System.Collections.Generic;
using System.Numerics.Hashing;

namespace System
{
    [Serializable]
    public struct ValueTuple<T1, T2, T3, T4>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;
        public T4 Item4;

        public ValueTuple(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }

        public override int GetHashCode()
        {
            // Hashing works in pairs: Item1 with Item2 and Item3 with Item4, and then the two
            // results are combined. A null item counts as 0.
            var h1 = HashHelpers.Combine(Item1?.GetHashCode() ?? 0, Item2?.GetHashCode() ?? 0);
            var h2 = HashHelpers.Combine(Item3?.GetHashCode() ?? 0, Item4?.GetHashCode() ?? 0);
            return HashHelpers.Combine(h1, h2);
        }

        public override bool Equals(object obj)
        {
            bool result = false;
            // A null or any other type, including a tuple with different type arguments, gives
            // false; otherwise all four items must match under their default comparers.
            if (obj is ValueTuple<T1, T2, T3, T4>)
            {
                var tuple = (ValueTuple<T1, T2, T3, T4>)obj;
                result = EqualityComparer<T1>.Default.Equals(Item1, tuple.Item1) && EqualityComparer<T2>.Default.Equals(Item2, tuple.Item2) &&
                    EqualityComparer<T3>.Default.Equals(Item3, tuple.Item3) && EqualityComparer<T4>.Default.Equals(Item4, tuple.Item4);
            }
            return result;
        }
    }
}
