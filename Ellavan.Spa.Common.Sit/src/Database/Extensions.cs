/*
 * Turns a provider's try-pattern failure into an exception: it returns the value on success,
 * otherwise throws DatabaseFacadeResourceNotAvailableException with the resource name and the
 * exception the provider reported.
 */
using System;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.Spa.Common.Sit.Database
{
    internal static class Extensions
    {
        public static T GetOrThrowResourceUnavailableException<T>(this IProvider<T> provider, string resourceName)
        {
            T value;
            Exception ex;
            if (!provider.TryGet(out value, out ex))
            {
                throw new DatabaseFacadeResourceNotAvailableException(resourceName, ex);
            }

            return value;
        }
    }
}
