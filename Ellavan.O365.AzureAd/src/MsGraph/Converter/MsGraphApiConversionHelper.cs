/*
 * Converts a string to a Guid without letting a malformed value throw: a bad format returns false
 * and leaves result at its default value, while a null string still throws ArgumentNullException.
 */
using System;

namespace Ellavan.O365.AzureAd.MsGraph.Converter
{
    internal static class MsGraphApiConversionHelper
    {
        internal static bool TryParseGuid(string arg, out Guid result)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(nameof(arg));
            }

            try
            {
                result = new Guid(arg);
                return true;
            }
            catch (FormatException)
            {
                result = default(Guid);
                return false;
            }
        }
    }
}
