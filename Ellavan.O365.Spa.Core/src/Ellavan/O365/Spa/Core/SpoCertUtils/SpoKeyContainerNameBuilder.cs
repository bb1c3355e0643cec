/*
 * Forms key container names for SharePoint Online by joining a static prefix with a per-instance
 * suffix. It uses the same two format strings as the Teams builder, so the names differ only where
 * the prefix's third argument differs.
 */
namespace Ellavan.O365.Spa.Core.SpoCertUtils
{
    using System.Globalization;

    using Ellavan.Spa.Common.CertUtils;

    public class SpoKeyContainerNameBuilder : IKeyContainerNameBuilder
    {
        /// <summary>
        /// Computed once at type initialization and also used by SpoCertKeeperFactory.
        /// </summary>
        public static string Prefix =
            string.Format(
                CultureInfo.InvariantCulture,
                ResourceStrings.GetString(977377793),
                ResourceStrings.GetString(977374605),
                ResourceStrings.GetString(977374664));

        public SpoKeyContainerNameBuilder(string suffix)
        {
            this.Suffix = suffix;
        }

        public string Suffix { get; set; }

        public string Build()
        {
            return string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(977377820), Prefix, this.Suffix);
        }
    }
}
