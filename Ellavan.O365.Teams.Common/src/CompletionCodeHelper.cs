/*
 * Lists every CompletionCode member whose bits are all set in a result, each on its own
 * tab-indented line, treating the enum as flags.
 */
using System;
using System.Linq;

namespace Ellavan.O365.Teams.Common
{
    public static class CompletionCodeHelper
    {
        public static string DetailedInfo(CompletionCode result)
        {
            var codes = ((CompletionCode[])Enum.GetValues(typeof(CompletionCode))).Where(code => (result & code) == code);
            return codes.Aggregate(string.Empty, (current, code) => current + $"\n\t{code}").TrimEnd(',');
        }
    }
}
