/*
 * Handles the case-insensitive "long" command-line token: IsLongCollect reports whether any
 * argument equals it, and GetStarndardArguments returns a copy with every occurrence removed,
 * other arguments kept in order.
 */
using System.Linq;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    public class GraphApiCmdLineParameters
    {
        public const string LongParam = "long";

        public static bool IsLongCollect(string[] args)
        {
            return args.Any(e => string.Compare(e, LongParam, System.StringComparison.OrdinalIgnoreCase) == 0);
        }

        public static string[] GetStarndardArguments(string[] args)
        {
            var list = args.ToList();

            list.RemoveAll(e => string.Compare(e, LongParam, System.StringComparison.OrdinalIgnoreCase) == 0);

            return list.ToArray();
        }
    }
}
