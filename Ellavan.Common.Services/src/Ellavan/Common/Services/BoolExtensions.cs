/*
 * Turns bool values into the lowercase JSON literals, unlike bool.ToString, which yields "True"
 * and "False".
 */
namespace Ellavan.Common.Services
{
    public static class BoolExtensions
    {
        public static readonly string TrueJsonLiteralName = "true";

        public static readonly string FalseJsonLiteralName = "false";

        internal static string ToJsonLiteral(this bool rawObject)
        {
            if (rawObject)
            {
                return TrueJsonLiteralName;
            }

            return FalseJsonLiteralName;
        }
    }
}
