/*
 * Builds a range command creator that runs commandText once per batch of at most size values. Each
 * batch is filtered with -eq on parameter, and size is also passed as ResultSize.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class CommandCreatorFactory
    {
        public static IRangeCommandCreator GetCommandCreatorWithEqFilter(string commandText, string parameter, uint size, IEnumerable<string> paramValues)
        {
            return new FilteredRangeCommandCreator(new EqFilterCreator(parameter, size, paramValues), commandText, (int)size);
        }
    }
}
