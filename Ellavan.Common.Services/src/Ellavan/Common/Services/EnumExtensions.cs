/*
 * Converts an int to an enum value only when that number is a defined member, with overloads that
 * fall back to a caller-supplied default.
 */
using System;

namespace Ellavan.Common.Services
{
    public class EnumExtensions
    {
        public static bool TryParse<TEnum>(int value, out TEnum enumResult)
            where TEnum : struct
        {
            // Only exact members count: for a flags enum defining 1 and 2, the value 3 fails; an
            // enum whose underlying type is not int makes Enum.IsDefined throw ArgumentException.
            var isDefined = Enum.IsDefined(typeof(TEnum), value);
            if (isDefined)
            {
                enumResult = (TEnum)Enum.Parse(typeof(TEnum), value.ToString());
                return true;
            }

            // new TEnum() is the zero value, even when no member has value zero.
            enumResult = new TEnum();
            return false;
        }

        public static TEnum Parse<TEnum>(int value, TEnum defaultValue)
            where TEnum : struct
        {
            if (TryParse(value, out TEnum enumResult))
            {
                return enumResult;
            }

            return defaultValue;
        }

        public static bool TryParse<TEnum>(int value, TEnum defaultValue, out TEnum enumResult)
            where TEnum : struct
        {
            if (TryParse(value, out enumResult))
            {
                return true;
            }

            enumResult = defaultValue;
            return false;
        }
    }
}
