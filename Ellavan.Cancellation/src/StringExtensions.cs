// Lost class of Ellavan.Cancellation, written from its callers (ConnectionHelper, Program, the builders,
// OracleAuditSettingsManager).
using System.Linq;

namespace Ellavan.Cancellation
{
    internal static class StringExtensions
    {
        internal static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>True when the value equals one of the candidates (ordinal).</summary>
        internal static bool In(this string value, params string[] candidates)
        {
            return candidates.Contains(value);
        }
    }
}
