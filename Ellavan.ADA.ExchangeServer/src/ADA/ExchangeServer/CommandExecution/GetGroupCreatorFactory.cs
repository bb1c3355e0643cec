/*
 * Builds range command creators that fetch groups matching given values of one property; the two
 * shortcuts only fix the property name and pass it through GetCommandCreator.
 */
#region

using System.Collections.Generic;

#endregion

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class GetGroupCreatorFactory
    {
        public static IRangeCommandCreator GetCreatorByWindowsEmailAddress(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("WindowsEmailAddress", size, paramValues);
        }

        public static IRangeCommandCreator GetCreatorByName(uint size, IEnumerable<string> paramValues)
        {
            return GetCommandCreator("Name", size, paramValues);
        }

        public static IRangeCommandCreator GetCommandCreator(string parameter, uint size, IEnumerable<string> paramValues)
        {
            // The command name comes from a fixed resolved key, while size and values are handed
            // on unchanged to the shared equality-filter factory.
            return CommandCreatorFactory.GetCommandCreatorWithEqFilter(StringResolver.ResolveString(-1021085659), parameter, size, paramValues);
        }
    }
}
