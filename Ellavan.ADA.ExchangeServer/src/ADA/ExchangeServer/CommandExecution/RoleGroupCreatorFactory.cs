/*
 * Creates commands that fetch role group membership for Guid identities. It can build one command
 * per identity through a GenericCommandCreator, or a single command directly.
 */
using Ellavan.Common.Powershell;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class RoleGroupCreatorFactory
    {
        public static IRangeCommandCreator GetRoleGroupMembership(IEnumerable<Guid> identities)
        {
            if (identities == null)
            {
                throw new ArgumentNullException();
            }

            // Builds one parameter dictionary per identity eagerly with ToList, each holding the
            // identity formatted with a resolved format string, and passes the
            // GetRoleGroupMembership method group as the command builder.
            return new GenericCommandCreator(
                   identities.Select((id) => { return new Dictionary<string, object> { { StringResolver.ResolveString(-1021085521), id.ToString(StringResolver.ResolveString(-1021085505)) } }; }).ToList(),
                   GetRoleGroupMembership);
        }
        public static IPowershellCommand GetRoleGroupMembership(IPowershellConnection connection, Guid identity)
        {
            Dictionary<string, object> pairs = new Dictionary<string, object>();
            pairs.Add(StringResolver.ResolveString(-1021085521), identity.ToString(StringResolver.ResolveString(-1021085505)));
            // Only this single-identity path adds ReadFromDomainController; the dictionaries built
            // for the range creator leave it out.
            pairs.Add("ReadFromDomainController", "$true");
            return GetRoleGroupMembership(connection, pairs);
        }

        public static IPowershellCommand GetRoleGroupMembership(IPowershellConnection connection, Dictionary<string, object> parameters)
        {
            return PowershellCommandCreator.CreateCommand(connection, StringResolver.ResolveString(-1021085736), parameters);
        }
    }
}
