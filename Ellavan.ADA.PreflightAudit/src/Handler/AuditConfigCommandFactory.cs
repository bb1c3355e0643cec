/*
 * Maps command names to handlers: GetSacl, SetSacl, GetAuditLog and SetAuditLog each get their own
 * handler, and all four share a PreflightAuditResponse. Any other name yields null.
 */
using System;
using Ellavan.Common.Messaging;


namespace Ellavan.ADA.PreflightAudit.Handler
{
    public class AuditConfigCommandFactory : CommandHandlerCreator
    {
        public override CommandHandler CreateCommandHandler(Command command)
        {
            // Names are matched ignoring case.
            if ("GetSacl".Equals(command.Name, StringComparison.OrdinalIgnoreCase))
                return new GetSaclCommandHandler();

            if ("SetSacl".Equals(command.Name, StringComparison.OrdinalIgnoreCase))
                return new SetSaclCommandHandler();

            if ("GetAuditLog".Equals(command.Name, StringComparison.OrdinalIgnoreCase))
                return new GetAuditLogCommandHandler();

            if ("SetAuditLog".Equals(command.Name, StringComparison.OrdinalIgnoreCase))
                return new SetAuditLogCommandHandler();

            return null;
        }

        public override Response CreateResponseHandler(Command command)
        {
            // Here names are compared with case-sensitive ordinal equality.
            if (command.Name.Equals("GetSacl") || command.Name.Equals("SetSacl") ||
                command.Name.Equals("GetAuditLog") || command.Name.Equals("SetAuditLog"))
                return new PreflightAuditResponse();

            return null;
        }
    }
}
