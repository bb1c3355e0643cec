/*
 * Holds a delegate that tries to read the next record of T from a reader into a ref argument and
 * returns whether it succeeded.
 */
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core
{
    public static class Delegates
    {
        public delegate bool TryGetNextRecordStrategy<T>(IDataSetReader<T> reader, ref T record);
    }
}
