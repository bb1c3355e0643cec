/*
 * Hands out one command per parameter dictionary, in the order given, building each through the
 * supplied conversion function.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Powershell;


namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class GenericCommandCreator : IRangeCommandCreator
    {
        private readonly List<Dictionary<string, object>> _parameters;
        private readonly System.Func<IPowershellConnection, Dictionary<string, object>, IPowershellCommand> _convertFunc;
        private int currentParameter = 0;

        public GenericCommandCreator(IEnumerable<Dictionary<string, object>> parameters, System.Func<IPowershellConnection, Dictionary<string, object>, IPowershellCommand> convertFunc)
        {
            // A null sequence becomes an empty list, so the first call returns false. Otherwise
            // the dictionaries are copied into a new list, so later changes to the caller's
            // sequence do not alter the batches.
            _parameters = (parameters == null) ? new List<Dictionary<string, object>>() : new List<Dictionary<string, object>>(parameters);
            _convertFunc = convertFunc;
        }

        public bool TryGetNextCommand(IPowershellConnection connection, out IPowershellCommand command)
        {
            if (this.currentParameter < _parameters.Count())
            {
                // The index is incremented before _convertFunc runs. If the conversion throws,
                // that dictionary is skipped on the next call.
                command = _convertFunc(connection, _parameters[this.currentParameter++]);
                return true;
            }

            command = null;
            return false;
        }
    }
}
