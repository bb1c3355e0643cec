// Missing from the tree; written from its caller (ScopeItemsSettingsSubscription), which asks
// whether a store modification mask carries any of the given flags (e.g. added or deleted).
using System;

namespace Ellavan.DataClassification
{
    public static class EnumHelper
    {
        public static bool HasFlag<TEnum>(TEnum value, TEnum flags) where TEnum : struct, IConvertible
        {
            return (Convert.ToUInt64(value) & Convert.ToUInt64(flags)) != 0;
        }
    }
}
