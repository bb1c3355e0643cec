/*
 * Builds range command creators that fetch role groups whose Name equals one of the given values,
 * using the shared equality-filter factory and a command name resolved from a fixed key.
 */
#region

using System.Collections.Generic;

#endregion

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class GetRoleGroupCreatorFactory
    {
        public static IRangeCommandCreator GetCreatorByName(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("Name", size, paramValues);
        }

        public static IRangeCommandCreator GetCommandCreator(string parameter, uint size, IEnumerable<string> paramValues)
        {
            return CommandCreatorFactory.GetCommandCreatorWithEqFilter(StringResolver.ResolveString(-1021085807), parameter, size, paramValues);
        }
    }
}
