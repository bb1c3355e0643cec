/*
 * Converts Guids to strings and back, with a parse that reports bad input through its return value
 * instead of throwing.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Catalog.CollectorSessions
{
    internal static class Helper
    {
        internal static string ConvertGuidToString(Guid x)
        {
            return x.ToString();
        }


        internal static bool TryConvertStringToGuid(string x, out Guid y)
        {
            // Set first so y is Guid.Empty whenever the parse fails.
            y = default(Guid);

            try
            {
                y = new Guid(x);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
