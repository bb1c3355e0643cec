/*
 * Exposes a primary and a fallback name formatter as shared static fields.
 */
using System.Collections.Generic;

internal static partial class ResolverRegistry
{
    public static INameFormatter Primary = new Single();
    public static INameFormatter Fallback = new Multi();

    private class ResolverBase : INameFormatter
    {
        protected Dictionary<ObjectKind, string> cache = new Dictionary<ObjectKind, string> ();

        public ResolverBase()
        {
        }

        /// <summary>
        /// A kind never added to the cache makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public string FormatName(ObjectKind key) => cache[key];
    }
}
