/*
 * Interprets the process arguments. The first one is a monitoring plan id that must parse as a
 * GUID; the rest are flags matched by name, ignoring leading dashes and case.
 */
using System.Linq;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Common
{
    public class CommandLineParser
    {
        public CommandLineParser(string[] args)
        {
            this.args = args;
        }

        public bool Forced { get { return HasParameter("forced"); } }
        public bool ScopeChanged { get { return HasParameter("scopechanged"); } }

        public string GetMonitoringPlanId()
        {
            if (ArgsCount() <= 0)
                return string.Empty;

            return args[0];
        }

        public bool HasParameter(string parameterName)
        {
            // Needs at least two arguments, then checks every argument, args[0] included, after
            // trimming leading dashes. So "--Forced" and "forced" both match "forced".
            return ArgsCount() > 1 && args.Any(x => parameterName.Equals(x.TrimStart('-'), System.StringComparison.InvariantCultureIgnoreCase));
        }

        public bool IsValid(string[] additionalParametes = null)
        {
            if (ArgsCount() <= 0 || !System.Guid.TryParse(args[0], out System.Guid _))
                return false;

            if (ArgsCount() == 1 || Forced || ScopeChanged)
                return true;

            // Without forced or scopechanged, the arguments are valid only if one listed name is
            // present. A null list gives false, and if two listed names are present
            // SingleOrDefault throws.
            return additionalParametes?.SingleOrDefault(x => HasParameter(x)) != null;
        }

        public int ArgsCount()
        {
            return args.Length;
        }

        public void WriteArgs(bool isInvalid = false)
        {
            var arguments = args.Length > 0 ? string.Join(";", args) : "None one";
            var message = "Command line arguments: " + (isInvalid ? "(invalid) " : "") + arguments;

            if (isInvalid)
            {
                Logger.Error(message);
                return;
            }

            Logger.Info(message);
        }

        private readonly string[] args;
    }
}
