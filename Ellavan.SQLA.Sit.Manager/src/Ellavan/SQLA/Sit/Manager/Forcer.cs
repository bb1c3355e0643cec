// Written from its callers (173 SqlaServiceHost: Program.Main and CommandLineArgs): the command-line
// mode that asks the running SQL Server state-in-time service to run operations now. The keys after the
// marker (OperationKeyParser) go into the service's force file (GetSqlaOperationForceConsumer), which
// the service's FileOperationForcer watches.
using System.Collections.Generic;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.SQLA.Sit.Manager
{
    public static class Forcer
    {
        /// <summary>The argument that starts the operation keys and selects this mode.</summary>
        public static readonly string CommandLineMark = OperationKeyParser.GetCommonMarker();

        public static void ForceOperationsCommandLine(string[] args, ITracer tracer)
        {
            List<OperationKey> keys = new OperationKeyParser(args).GetOperationKeys();
            if (keys.Count == 0)
            {
                tracer.Warning("No operation to force in the command line");
                return;
            }

            using (var consumer = SqlaSitManagerServiceFactory.GetSqlaOperationForceConsumer())
            {
                consumer.Put(keys);
            }

            tracer.Info($"{keys.Count} operation(s) forced");
        }
    }
}
