// Written from its callers (117 AuditRecord, 120 AuditRecordFactory, 122/141/170/171/172 log
// levels): the product's Ellavan.Spa.Common.EnumExtensions is missing from the tree.
using System;
using System.Linq;

namespace Ellavan.Spa.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Every declared member of the enum, in the order Enum.GetValues gives them.
        /// </summary>
        public static TEnum[] GetValues<TEnum>()
            where TEnum : struct
        {
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToArray();
        }

        /// <summary>Throws ArgumentException unless the type is an enum.</summary>
        public static void CheckIsEnum(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (!type.IsEnum)
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Type '{0}' is not an enum", type.FullName), nameof(type));
        }
    }
}
