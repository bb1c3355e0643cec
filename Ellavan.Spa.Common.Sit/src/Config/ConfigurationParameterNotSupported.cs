/*
 * Fixed per-type default values: false, -1, null, a zero TimeSpan and SiteCollectionType.None.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
    internal static class ConfigurationParameterNotSupported
    {
        public static readonly bool Bool = default(bool);
        /// <summary>
        /// -1 rather than 0, so this value cannot be mistaken for a real zero.
        /// </summary>
        public static readonly int Int32 = -1;
        public static readonly string String = default(string);
        public static readonly TimeSpan TimeSpan = default(TimeSpan);
        public static readonly SiteCollectionType SiteCollectionType = SiteCollectionType.None;
    }
}
