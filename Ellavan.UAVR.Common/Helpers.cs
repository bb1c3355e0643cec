// Part of Ellavan.UAVR.Common, missing from the tree and written from its callers (175
// MainService, RegistryIdentityProvider).
using System;
using System.Collections.Generic;

namespace Ellavan.UAVR.Common.Helpers
{
    /// <summary>The process's registry of shared services, one instance a type.</summary>
    public class IServiceFactory
    {
        public static readonly IServiceFactory Instance = new IServiceFactory();

        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void RegisterService<T>(T service)
        {
            lock (services)
                services[typeof(T)] = service;
        }

        /// <summary>False (and the default) when no service of that type is registered.</summary>
        public bool GetService<T>(out T service)
        {
            lock (services)
            {
                var found = services.TryGetValue(typeof(T), out var value);
                service = found ? (T)value : default(T);
                return found;
            }
        }
    }
}

namespace Ellavan.UAVR.Common.Logs
{
    public static class CommonConstants
    {
        /// <summary>The extension of a session's action log on the server.</summary>
        public const string ActionLogType = global::UAVR.Common.Constants.UaaBaseFileExtension;
    }
}
