using System;

namespace Ellavan.Common.Sit.Provider
{
    // Lost from the decompiled tree; written from its callers (the retention executors).
    public static class ProviderExtensions
    {
        /// <summary>
        /// Returns false with the exception, and the default value, when Get throws.
        /// </summary>
        public static bool TryGet<T>(this IProvider<T> provider, out T value, out Exception exception)
        {
            try
            {
                value = provider.Get();
                exception = null;
                return true;
            }
            catch (Exception x)
            {
                value = default(T);
                exception = x;
                return false;
            }
        }

        public static bool TryGet<TContext, T>(this IProvider<TContext, T> provider, TContext context, out T value, out Exception exception)
        {
            try
            {
                value = provider.Get(context);
                exception = null;
                return true;
            }
            catch (Exception x)
            {
                value = default(T);
                exception = x;
                return false;
            }
        }

        // Lost from the decompiled tree; written from its caller (059 ContainerDatabaseFacadeBase).
        /// <summary>
        /// Converts the target's value on every Get.
        /// </summary>
        public static IProvider<TResult> Adapt<T, TResult>(this IProvider<T> provider, Func<T, TResult> converter)
        {
            return new ProviderFunction<TResult>(() => converter(provider.Get()));
        }

        // Written from its caller (154 SqlaSitManagerServiceFactory).
        /// <summary>
        /// Narrows a keyed provider to one context: each Get asks the target for that context.
        /// </summary>
        public static IProvider<T> AdaptContext<TContext, T>(this IProvider<TContext, T> provider, TContext context)
        {
            return new ProviderFunction<T>(() => provider.Get(context));
        }
    }
}
