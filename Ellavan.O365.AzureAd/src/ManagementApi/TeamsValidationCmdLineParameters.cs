/*
 * Recognizes the validate and collect-teams command-line switches by comparing whole arguments
 * ordinally and ignoring case. Two predicates report whether a switch is present.
 * GetStandardArguments returns a copy of the arguments without those switches, keeping the rest in
 * their order.
 */
using System;
using System.Linq;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public static class TeamsValidationCmdLineParameters
    {
        public const string ValidateParameter = "validate";
        public const string CollectTeamsParameter = "collect-teams";

        /// <summary>
        /// Only an exact whole-argument match counts, so "--validate" or "validate=1" is not
        /// recognized.
        /// </summary>
        public static bool IsValidate(string[] args)
            => args.Any(x => string.Compare(x, ValidateParameter, StringComparison.OrdinalIgnoreCase) == 0);

        public static bool CollectTeams(string[] args)
             => args.Any(x => string.Compare(x, CollectTeamsParameter, StringComparison.OrdinalIgnoreCase) == 0);

        /// <summary>
        /// Every occurrence of either switch is removed, and the input array is left unchanged.
        /// Example: {"-x", "VALIDATE", "y", "collect-teams"} becomes {"-x", "y"}.
        /// </summary>
        public static string[] GetStandardArguments(string[] args)
        {
            var result = args.ToList();
            result.RemoveAll(x =>
                string.Compare(x, ValidateParameter, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(x, CollectTeamsParameter, StringComparison.OrdinalIgnoreCase) == 0
                );
            return result.ToArray();
        }
    }
}
