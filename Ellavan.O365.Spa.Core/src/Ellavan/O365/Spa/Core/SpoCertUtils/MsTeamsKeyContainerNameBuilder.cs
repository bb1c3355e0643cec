/*
 * Forms key container names for Teams by joining a shared static prefix with a per-instance suffix
 * through a resource format string. The prefix is also what MsTeamsCertKeeperFactory hands to its
 * CertKeeper.
 */
namespace Ellavan.O365.Spa.Core.SpoCertUtils
{
    using System.Globalization;

    using Ellavan.Spa.Common.CertUtils;

    public class MsTeamsKeyContainerNameBuilder : IKeyContainerNameBuilder
    {
        /// <summary>
        /// Formatted once at type initialization; it differs from the SPO prefix only in its third
        /// argument.
        /// </summary>
        public static string Prefix =
            string.Format(
                CultureInfo.InvariantCulture,
                ResourceStrings.GetString(977377793),
                ResourceStrings.GetString(977374605),
                ResourceStrings.GetString(977377810));

        public MsTeamsKeyContainerNameBuilder(string suffix)
        {
            this.Suffix = suffix;
        }

        /// <summary>
        /// Settable after construction, and Build reads the value current at call time.
        /// </summary>
        public string Suffix { get; set; }

        public string Build()
        {
            return string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(977377820), Prefix, this.Suffix);
        }
    }
}
