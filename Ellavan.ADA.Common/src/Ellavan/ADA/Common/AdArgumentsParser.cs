/*
 * Turns Mediator start-up arguments into an AdArguments object, either from one of two
 * single-switch modes or from a positional GUID form whose keyword tokens are read by
 * AdSummaryArgumentsHelper.
 */
using System;
using Ellavan.Common.Services;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common
{
    public class AdArgumentsParser
    {
        private const string removeServiceParam = "/removeService";
        private const string auditParam = "/audit";

        /// <summary>
        /// Попытка преобразовать массив строк в объект аргументов, 
        /// передаваемых Mediator'у
        /// </summary>
        /// <param name="args">Аргументы, полученные при запуске Mediator'а</param>
        /// <param name="arguments">Объект с аргументами, переданными Mediator'у</param>
        /// <returns>true, если удалось преобразовать;
        /// в противном случае - false</returns>
        public static bool TryParse(string[] args, out AdArguments arguments)
        {
            arguments = null;
            if (args.Length <= 0)
                return false;
            // The mode switches count only as the first argument, matched case-sensitively, and
            // any further arguments are ignored.
            if (args[0] == removeServiceParam)
            {
                arguments = new AdArguments { IsRemoveServiceMode = true };
                return true;
            }
            if (args.Length >= 1 && args[0] == auditParam)
            {
                arguments = new AdArguments { IsAuditMode = true };
                return true;
            }
            // The positional form needs at least a container GUID and an audit system GUID.
            if (args.Length < 2)
                return false;
            Guid nodeId;
            if (!GuidServices.TryParse(args[0], out nodeId))
                return false;
            arguments = new AdArguments { ContainerId = nodeId };
            if (args.Length > 1)
            {
                Guid dcNodeId;
                // This false return leaves arguments already created with ContainerId set, unlike
                // the earlier failures, which leave it null.
                if (!GuidServices.TryParse(args[1], out dcNodeId))
                    return false;
                arguments.AuditSystemId = dcNodeId;
            }
            Guid scopeItemId;
            // Example: g1 g2 g3 Name daily err.log gives scope item g3, name Name, error file
            // err.log (always the last argument) and Daily collection.
            if (args.Length > 2 && GuidServices.TryParse(args[2], out scopeItemId))
            {
                arguments.ScopeItemId = scopeItemId;
                // Set Errorfile
                arguments.ErrorFileName = args[args.Length - 1];
            }
            // The fourth argument is taken as the scope item name even when the third was not a
            // GUID.
            if (args.Length > 3)
            {
                arguments.ScopeItemName = args[3];
            }
            // Daily update
            DataCollectionType dataCollectionType;
            // daily or forced may appear anywhere after the first argument; without either,
            // RealTime is used.
            if (AdSummaryArgumentsHelper.TryParse(args, out dataCollectionType))
            {
                arguments.DataCollectionType = dataCollectionType;
            }
            else
            {
                arguments.DataCollectionType = DataCollectionType.RealTime;
            }

            arguments.IncrementalUpdateRequired =  AdSummaryArgumentsHelper.IsIncrementalUpdateRequired(args);
            return true;
        }
    }
}
