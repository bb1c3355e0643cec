/*
 * Builds range command creators that fetch users matching given values of one property. The Guid
 * overloads map each Guid to its string form before the property-specific shortcuts reach
 * GetCommandCreator and the shared equality-filter factory.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class GetUserCreatorFactory
    {
        public static IRangeCommandCreator GetCreatorByExternalId(uint size, IEnumerable<Guid> paramValues)
        {
            // The Select is deferred, so the Guids are converted only as the values are enumerated
            // later.
            return GetCreatorByExternalId(size, paramValues.Select(a => a.ToString()));
        }

        public static IRangeCommandCreator GetCreatorByExternalId(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("ExternalDirectoryObjectId", size, paramValues);
        }

        public static IRangeCommandCreator GetCreatorByName(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("Name", size, paramValues);
        }

        public static IRangeCommandCreator GetCreatorByExchangeObjectId(uint size, IEnumerable<Guid> paramValues)
        {
            // The Exchange object id is matched through the Identity property.
            return GetCommandCreator("Identity", size, paramValues.Select(a => a.ToString()));
        }

        public static IRangeCommandCreator GetCommandCreator(string parameter, uint size, IEnumerable<string> paramValues)
        {
            return CommandCreatorFactory.GetCommandCreatorWithEqFilter(StringResolver.ResolveString(-1021085749), parameter, size, paramValues);
        }
    }
}
