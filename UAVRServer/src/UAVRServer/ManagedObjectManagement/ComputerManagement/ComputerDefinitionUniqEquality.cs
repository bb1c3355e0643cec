/*
 * Treats two definitions as one computer when their unique ids match, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement
{
    public class ComputerDefinitionUniqEquality : IEqualityComparer<ComputerDefinition>
    {
        public bool Equals(ComputerDefinition x, ComputerDefinition y)
        {
            // Null never equals anything; GetHashCode needs the definition, its identity and its
            // id all to be non-null.
            if ((x != null) && (y != null))
                return (StringComparer.InvariantCultureIgnoreCase.Compare(x.ComputerIdentity.UniqId, y.ComputerIdentity.UniqId) == 0);

            return false;
        }

        public int GetHashCode(ComputerDefinition obj)
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.ComputerIdentity.UniqId);
        }
    }
}
