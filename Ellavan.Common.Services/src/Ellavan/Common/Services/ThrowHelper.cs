/*
 * Guard methods that throw a specific argument or disposal exception when their check fails and
 * return silently otherwise, so a caller validates in one line.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Ellavan.Common.Services
{
    /// <summary>
    /// Helper class to throw exceptions.
    /// </summary>
    public static class ThrowHelper
    {
        public static void ThrowIfNull(object o, string argumentName)
        {
            if (o == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Both null and the empty string throw ArgumentException, not ArgumentNullException; a
        /// string of spaces passes.
        /// </summary>
        public static void ThrowIfNullOrEmpty(string s, string argumentName)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentException(argumentName + " argument cannot be null or empty.", argumentName);
            }
        }

        public static void ThrowIfEmptyGuid(Guid id, string argumentName)
        {
            // Only Guid.Empty is rejected; any other Guid passes.
            if (id == Guid.Empty)
            {
                throw new ArgumentException(argumentName + " argument cannot be empty Guid.", argumentName);
            }
        }

        /// <summary>
        /// The three overloads differ only in how the name given to ObjectDisposedException is
        /// obtained.
        /// </summary>
        public static void ThrowIfDisposed(bool disposed, string objectName)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(objectName);
            }
        }

        public static void ThrowIfDisposed(bool disposed, Type objectType)
        {
            if (disposed)
            {
                // Type.Name is the simple name, without namespace.
                throw new ObjectDisposedException(objectType.Name);
            }
        }

        public static void ThrowIfDisposed(bool disposed, object obj)
        {
            if (disposed)
            {
                // GetType gives the runtime type, so a derived instance reports the derived class
                // name; obj must be non-null whenever disposed is true.
                throw new ObjectDisposedException(obj.GetType().Name);
            }
        }
    }
}
