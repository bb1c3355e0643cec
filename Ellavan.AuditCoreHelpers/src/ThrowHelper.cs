/*
 * Argument and state guards that throw the standard exception for a null object, a null or empty
 * string, Guid.Empty, or a disposed object.
 */
using System;

namespace Ellavan.AuditCoreHelpers
{
    public static class ThrowHelper
    {
        public static void ThrowIfNull(object o, string argumentName)
        {
            if (o == null)
                throw new ArgumentNullException(argumentName);
        }

        /// <summary>
        /// Whitespace-only strings pass; only null and the zero-length string throw.
        /// </summary>
        public static void ThrowIfNullOrEmpty(string s, string argumentName)
        {
            if (string.IsNullOrEmpty(s))
                throw new ArgumentException($"{argumentName} can't be null or empty", argumentName);
        }

        public static void ThrowIfEmptyGuid(Guid id, string argumentName)
        {
            if (id == Guid.Empty)
                throw new ArgumentException($"{argumentName} can't be empty guid", argumentName);
        }

        /// <summary>
        /// The exception carries the runtime type name of obj, so obj must be non-null whenever
        /// disposed is true.
        /// </summary>
        public static void ThrowIfDisposed(bool disposed, object obj)
        {
            if (disposed)
                throw new ObjectDisposedException(obj.GetType().Name);
        }
    }
}
