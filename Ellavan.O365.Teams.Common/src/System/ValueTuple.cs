/*
 * A two-item value tuple with public mutable fields, plus equality and hashing by item.
 */
using System;
using System.Collections.Generic;
using System.Numerics.Hashing;

namespace System
{
    [Serializable]
    public struct ValueTuple<T1, T2>
    {
        public T1 Item1;
        public T2 Item2;

        public ValueTuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public override int GetHashCode()
        {
            return HashHelpers.Combine(Item1?.GetHashCode() ?? 0, Item2?.GetHashCode() ?? 0);
        }

        public override bool Equals(object obj)
        {
            bool result = false;
            // A null or any other type gives false; otherwise both items are compared with their
            // default comparers, and a null item hashes as 0 in GetHashCode.
            if (obj is ValueTuple<T1, T2>)
            {
                var tuple = (ValueTuple<T1, T2>)obj;
                result = EqualityComparer<T1>.Default.Equals(Item1, tuple.Item1) && EqualityComparer<T2>.Default.Equals(Item2, tuple.Item2);
            }
            return result;
        }
    }
}
