/*
 * Parses the reporter command line. A container GUID is required first and a scope item GUID may
 * come second. A validation flag may appear anywhere, and the last argument is taken as the error
 * file name.
 */
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.ExchangeOnline.Reporter
{
    public class ExchangeOnlineReporterArguments
    {
        public const string ValidationParam = "validate";

        public System.Guid ContainerId { get; set; }
        public System.Guid ScopeItemId { get; set; }

        public string ErrorFileName { get; set; }

        public bool ValidationRun { get; set; }

        public static bool TryParse(string[] args, out ExchangeOnlineReporterArguments arguments)
        {
            arguments = null;
            if (args.Length < 1)
                return false;

            System.Guid containerId;
            if (!GuidServices.TryParse(args[0], out containerId))
                return false;
            arguments = new ExchangeOnlineReporterArguments {ContainerId = containerId};

            System.Guid scopeItemId;
            // A second argument that is not a GUID leaves ScopeItemId at its default, and parsing
            // still succeeds.
            if (args.Length > 1 && GuidServices.TryParse(args[1], out scopeItemId))
                arguments.ScopeItemId = scopeItemId;

            // Scans from the end and stops at the first exact, case-sensitive match of "validate".
            // For example, { containerGuid, scopeGuid, "validate", "err.txt" } sets ValidationRun
            // to true and ErrorFileName to "err.txt".
            for (var i = args.Length - 1; i >= 0; i--)
            {
                if (args[i].Equals(ValidationParam))
                {
                    arguments.ValidationRun = true;
                    break;
                }
                continue;
            }

            arguments.ErrorFileName = args[args.Length - 1];

            return true;
        }
    }
}
