/*
 * Guard methods that throw the standard argument or disposal exception when a check fails and
 * otherwise return without effect.
 */
using System;

namespace Ellavan.Common.Services
{
	public static class ThrowHelper
	{
		public static void ThrowIfNull(object o, string argumentName)
		{
			if (o == null)
			{
				throw new ArgumentNullException(argumentName);
			}
		}

		public static void ThrowIfNullOrEmpty(string s, string argumentName)
		{
			// Null and an empty string both raise ArgumentException here, not
			// ArgumentNullException.
			if (string.IsNullOrEmpty(s))
			{
				throw new ArgumentException(argumentName + " should not be empty!", argumentName);
			}
		}

		public static void ThrowIfEmptyGuid(Guid id, string argumentName)
		{
			if (id == Guid.Empty)
			{
				throw new ArgumentException(argumentName + " should not be empty!", argumentName);
			}
		}

		public static void ThrowIfDisposed(bool disposed, string objectName)
		{
			if (disposed)
				throw new ObjectDisposedException(objectName);
		}

		/// <summary>
		/// The reported object name is the type's short name, without its namespace.
		/// </summary>
		public static void ThrowIfDisposed(bool disposed, Type objectType)
		{
            if (disposed)
				throw new ObjectDisposedException(objectType.Name);
        }

		public static void ThrowIfDisposed(bool disposed, object obj)
		{
            // Uses the runtime type of obj, so a derived instance reports the derived class name.
            if (disposed)
				throw new ObjectDisposedException(obj.GetType().Name);
        }
	}
}
