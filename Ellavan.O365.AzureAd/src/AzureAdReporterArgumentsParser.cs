/*
 * Turns a reporter command line into AzureAdReporterArguments and returns false for any argument
 * layout it does not accept.
 */
using Ellavan.Common.Services;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.AzureAd
{
    public class AzureAdReporterArgumentsParser
    {
        public const string InitialParam = "-initial";

        public static bool TryParseArguments(string[] args, out AzureAdReporterArguments arguments)
        {
            arguments = null;

            // 030's FileBasedWorkflowComponentWithResult ends an item's line with " -ErrorCode "<file>""; an unquoted file is split at its spaces.
            int errorCodeSwitch = Array.IndexOf(args, "-ErrorCode");
            // The switch must come after at least one argument and have something after it. The
            // switch token is dropped and all later tokens are joined with single spaces, so id
            // -ErrorCode C:\My Logs\e.txt becomes id followed by C:\My Logs\e.txt.
            if (errorCodeSwitch > 0 && errorCodeSwitch + 1 < args.Length)
                args = args.Take(errorCodeSwitch).Concat(new[] { string.Join(" ", args, errorCodeSwitch + 1, args.Length - errorCodeSwitch - 1) }).ToArray();
            // container id [-initial] [scopeitemid] [errorfilename]
            if (args.Length < 1 || args.Length > 4)
                return false;

            var readonlyArgs = new List<string>(args);
            
            Guid containerId;
            if (!GuidServices.TryParse(readonlyArgs[0], out containerId))
                return false;

            arguments = new AzureAdReporterArguments { ContainerId = containerId };

            readonlyArgs.RemoveAt(0);

            // Scans from the end and removes only the last exact, case-sensitive -initial. A
            // second copy stays in the list and is then read as a positional value, either as the
            // scope-item id or as the error file name.
            for (int i = readonlyArgs.Count - 1; i >= 0; i--)
            {
                if (readonlyArgs[i].Equals(InitialParam))
                {
                    arguments.InitialRun = true;
                    readonlyArgs.RemoveAt(i);
                    break;
                }
            }

            // A container id alone, with or without -initial, is a complete, valid line.
            if (!readonlyArgs.Any())
                return true;

            Guid scopeItemId;
            if (!GuidServices.TryParse(readonlyArgs[0], out scopeItemId))
                return false;

            arguments.ScopeItemId = scopeItemId;

            readonlyArgs.RemoveAt(0);

            if (readonlyArgs.Any())
            {
                arguments.ErrorFileName = readonlyArgs[0];
                readonlyArgs.RemoveAt(0);
            }

            // Anything left after the error file name makes the parse fail, even though arguments
            // has already been assigned.
            return !readonlyArgs.Any();
        }
    }
}
