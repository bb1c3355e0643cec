/*
 * Provides ForEach extension methods that run an action on every item of a sequence, for both
 * non-generic and generic sequences.
 */
using System;
using System.Collections;

namespace Ellavan.ADA.Common
{
    public static class CollectionsExtensions
    {
        /// <summary>
        /// The foreach casts each item to T, so an item of another type throws; a null action
        /// throws before any item is visited.
        /// </summary>
        public static void ForEach<T>(this IEnumerable collection, Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            foreach (T item in collection)
            {
                action(item);
            }
        }

        /// <summary>
        /// The typed form the callers use with method groups and lambdas (AlertDump, EffectiveAccessManager).
        /// </summary>
        public static void ForEach<T>(this System.Collections.Generic.IEnumerable<T> collection, Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            foreach (T item in collection)
            {
                action(item);
            }
        }
    }
}
