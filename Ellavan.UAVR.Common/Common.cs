// Part of Ellavan.UAVR.Common, missing from the tree and written from its callers (157, 158).
using System;
using System.Diagnostics;

namespace Ellavan.UAVR.Common
{
    /// <summary>Attribute names of a managed object node in the configuration store.</summary>
    public static class ADAttributeNames
    {
        public const string Name = "Name";
        public const string Enabled = "Enabled";
    }

    /// <summary>Attribute names of the collector entry under a managed object.</summary>
    public static class ConfigurationValueNames
    {
        public const string IsUsed = "IsUsed";
    }

    /// <summary>The text that heads a failed configuration-store operation.</summary>
    public static class ConfigOpHelper
    {
        public static string GetConfigurationOperationInfo() => "A configuration store operation failed.";
    }
}

namespace Ellavan.UAVR.Common.TraceService
{
    /// <summary>The common trace of the UAVR libraries (System.Diagnostics.Trace).</summary>
    public static class CommonLogger
    {
        public static void Error(string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} ERROR [Ellavan.UAVR] {message}");
        }
    }
}
