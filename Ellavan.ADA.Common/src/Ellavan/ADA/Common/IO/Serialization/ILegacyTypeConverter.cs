/*
 * Converts a value of legacy type L into the current type T.
 */
using System;

namespace Ellavan.ADA.Common.IO.Serialization
{
    public interface ILegacyTypeConverter<T, L>
    {
        T Convert(L legacyType);
    }
}
