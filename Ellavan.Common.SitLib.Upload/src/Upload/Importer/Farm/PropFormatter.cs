// Written from its callers (153 ConfRepObjectBuilder, 126 and 147 converters): the formatter of
// numeric property values, lost from this assembly. Values are written as invariant decimal text.
using System.Globalization;

namespace Ellavan.Common.SitLib.Upload.Importer.Farm
{
    public static class PropFormatter
    {
        public static string IntegerToDecimalString(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string IntegerToDecimalString(ulong value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
