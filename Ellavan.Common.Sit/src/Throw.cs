/*
 * Guard helpers that throw ArgumentNullException or ArgumentException carrying the given parameter
 * name; the ElseReturn forms hand back the checked value, so a guard can sit inside an assignment.
 */
using System;
using System.Collections;

namespace Ellavan.Common.Sit
{
    public static class Throw
    {
        /// <summary>
        /// For a non-nullable value type T the null test is never true, so this call never throws.
        /// </summary>
        public static void IfNull<T>(this T instance, string name = null)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static T IfNullElseReturn<T>(this T instance, string name = null)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(name);
            }

            return instance;
        }

        public static string IfNullOrEmptyElseReturn(this string instance, string name = null)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(name);
            }

            // Only the exact empty string is rejected; whitespace such as " " passes.
            if (instance == string.Empty)
            {
                throw new ArgumentException("Parameter cannot be empty.", name);
            }

            return instance;
        }

        /// <summary>
        /// Example: a collection of 2 with expectedLength 3 throws with a message naming counts '2'
        /// and '3'.
        /// </summary>
        public static void IfCountNotEqual(
            ICollection collection,
            int expectedLength,
            string name)
        {
            if (collection.Count != expectedLength)
            {
                throw new ArgumentException(
                    string.Format("Actual collection count '{0}' is not equal to expected count '{1}'.",
                                  collection.Count,
                                  expectedLength),
                    name);
            }
        }

        /// <summary>
        /// Uses the as operator, so it succeeds when instance is T or derives from or implements
        /// it; user-defined conversion operators are not applied.
        /// </summary>
        public static void IfNotOfTypeElseConvert<T>(object instance, string name, out T result) where T : class
        {
            result = instance as T;

            if (result == null)
            {
                throw new ArgumentException(
                    string.Format("Type of actual object '{0}' is not '{1}' or doesn't inherit from it.",
                                  instance.GetType(),
                                  typeof (T)),
                    name);
            }
        }

        /// <summary>
        /// Only a zero Length fails; the elements are not inspected, so an array of nulls passes.
        /// </summary>
        public static void IfEmpty<T>(T[] array, string name)
        {
            if ((array.Length == 0))
            {
                throw new ArgumentException("Parameter must not be empty.", name);
            }
        }
    }
}
