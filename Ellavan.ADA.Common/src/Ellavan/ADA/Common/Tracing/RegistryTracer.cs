/*
 * Writes the text of the registry manager singleton's two key sets, change reporter keys and then
 * management object keys, to the trace, each after the same header line.
 */
using System.Diagnostics;
using Ellavan.ADA.Common.Registry;

namespace Ellavan.ADA.Common.Tracing
{
    public static class RegistryTracer
    {
        public static void TraceRegistryNodes()
        {
            Trace.TraceInformation("RegistryTracer.TraceRegistryNodes: ");
            Trace.TraceInformation(Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.ToString());
            Trace.TraceInformation("RegistryTracer.TraceRegistryNodes: ");
            Trace.TraceInformation(Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys.ToString());
        }
    }
}
