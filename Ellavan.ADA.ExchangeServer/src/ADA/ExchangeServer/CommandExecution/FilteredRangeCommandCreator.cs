/*
 * Turns each filter produced by an IFilterCreator into a PowerShell command with Filter and
 * ResultSize parameters. It stops when the filter creator has no more filters. Because the filter
 * creator keeps its own position, one instance covers the batches in a single pass.
 */
using System.Collections.Generic;
using Ellavan.Common.Powershell;
using System.Management.Automation;


namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    public class FilteredRangeCommandCreator : IRangeCommandCreator
    {
        private readonly IFilterCreator _rangeFilterCreator;
        private string _commandText;
        private int _resultSize;

        public FilteredRangeCommandCreator(IFilterCreator rangeFilterCreator, string commandText, int resultSize)
        {
            this._rangeFilterCreator = rangeFilterCreator;
            this._commandText = commandText;
            this._resultSize = resultSize;
        }

        public bool TryGetNextCommand(IPowershellConnection connection, out IPowershellCommand command)
        {
            string filter;
            // Returns false, with a null command, as soon as the filter creator runs out. The
            // caller's loop ends without building an empty command.
            if (!this._rangeFilterCreator.TryGetNextFilter(out filter))
            {
                command = null;
                return false;
            }

            command = CreatePowershellCommand(connection, filter);
            return true;
        }

        protected IPowershellCommand CreatePowershellCommand(IPowershellConnection connection, string filter)
        {

            Dictionary<string, object> parameters = new Dictionary<string, object>(2);
            parameters.Add("Filter", filter);
            // ResultSize is the same number for every batch; when built through
            // CommandCreatorFactory it equals the batch size, including 0.
            parameters.Add("ResultSize", this._resultSize);
            return PowershellCommandCreator.CreateCommand(connection, _commandText, parameters);
        }
    }
}
