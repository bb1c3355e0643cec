/*
 * Exposes data-folder paths through one shared IPathInfoProvider whose getters create a static
 * resolver the first time they are used. The resolver comes from the registry-based
 * implementation, or from the default one if creating it throws. Each getter calls
 * EnsureDataPathResolverIsCreated before reading the resolver.
 */
using System;
using System.IO;
using Ellavan.Common.DataPathResolver;
using SCMLib;

namespace Ellavan.WSA.HostLibrary
{
    public static class HostGlobals
    {
        private static IDataPathResolver DataPathResolver;
        private static object DataPathResolverSyncRoot = new object();
        private static PathInfoProvider PathInfoProviderField = new PathInfoProvider();
        public static IPathInfoProvider PathInfoProviderInstance { get { return PathInfoProviderField; } }

        private static void EnsureDataPathResolverIsCreated()
        {
            // Only one thread can create the resolver at a time, so concurrent first calls build
            // it once.
            lock (DataPathResolverSyncRoot)
            {
                if (DataPathResolver != null)
                    return;

                try
                {
                    DataPathResolver = RegistryDataPathResolver.CreateInstance();
                }
                catch (Exception)
                {
                    // Any exception from registry creation selects the default resolver, so later
                    // calls never retry the registry.
                    DataPathResolver = DefaultDataPathResolver.Instance;
                }
            }
        }

        private sealed class PathInfoProvider : IPathInfoProvider
        {
            public string ShortTermPath
            {
                get
                {
                    EnsureDataPathResolverIsCreated();
                    return DataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm);
                }
            }

            public string TraceLogPath
            {
                get
                {
                    EnsureDataPathResolverIsCreated();
                    // The log subfolder is the last segment of the SCMLib directory, so a
                    // directory such as "C:\x\Tools" gives Logs combined with "Tools".
                    return DataPathResolver.ResolveDataPath(Funcs.Combine(WellKnownDataPath.Logs, new DirectoryInfo(Funcs.GetSCMLibDirectory()).Name));
                }
            }
        }
    }
}
