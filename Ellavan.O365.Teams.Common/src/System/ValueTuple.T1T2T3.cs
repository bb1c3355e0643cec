/*
 * A three-item value tuple with public mutable fields, plus equality and hashing by item.
 */
using System;
using System.Collections.Generic;
using System.Numerics.Hashing;

namespace System
{
    [Serializable]
    public struct ValueTuple<T1, T2, T3>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;

        public ValueTuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public override int GetHashCode()
        {
            // A null item hashes as 0; Item1 and Item2 are combined first, and that result is then
            // combined with Item3.
            var h1 = HashHelpers.Combine(Item1?.GetHashCode() ?? 0, Item2?.GetHashCode() ?? 0);
            return HashHelpers.Combine(h1, Item3?.GetHashCode() ?? 0);
        }

        public override bool Equals(object obj)
        {
            bool result = false;
            // A null or any other type fails this test, giving false; otherwise the items are
            // compared in order with the default comparers, stopping at the first mismatch.
            if (obj is ValueTuple<T1, T2, T3>)
            {
                var tuple = (ValueTuple<T1, T2, T3>)obj;
                result = EqualityComparer<T1>.Default.Equals(Item1, tuple.Item1) && EqualityComparer<T2>.Default.Equals(Item2, tuple.Item2) &&
                    EqualityComparer<T3>.Default.Equals(Item3, tuple.Item3);
            }
            return result;
        }
    }
}
