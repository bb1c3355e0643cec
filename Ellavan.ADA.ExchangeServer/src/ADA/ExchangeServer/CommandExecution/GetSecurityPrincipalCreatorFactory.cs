/*
 * Builds range command creators that fetch security principals by Sid, Identity or Name. Each
 * shortcut only fixes the property, and GetCommandCreator adds a command name resolved from a
 * fixed key.
 */
#region

using System.Collections.Generic;

#endregion

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class GetSecurityPrincipalCreatorFactory
    {
        public static IRangeCommandCreator GetCreatorBySid(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("Sid", size, paramValues);
        }

        public static IRangeCommandCreator GetCreatorByIdentity(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("Identity", size, paramValues);
        }

        public static IRangeCommandCreator GetCreatorByName(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("Name", size, paramValues);
        }

        /// <summary>
        /// Callers may pass any other property name here; size and values go to the equality-filter
        /// factory unchanged.
        /// </summary>
        public static IRangeCommandCreator GetCommandCreator(string parameter, uint size, IEnumerable<string> paramValues)
        {
            return CommandCreatorFactory.GetCommandCreatorWithEqFilter(StringResolver.ResolveString(-1021085769), parameter, size, paramValues);
        }
    }
}
