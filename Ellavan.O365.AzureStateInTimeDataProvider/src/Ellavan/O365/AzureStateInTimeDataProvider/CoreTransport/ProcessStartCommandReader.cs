/*
 * Builds a ProcessStartCommand from a command's parameter list, where only a parameter named
 * Validate sets a field.
 */
using Ellavan.Common.Messaging;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport
{
    public class ProcessStartCommandReader : CommandParametersReader
    {
        protected override CommonCommand Create(Command command)
        {
            CommandParameter parameter = default(CommandParameter);
            ProcessStartCommand nodeCommand = new ProcessStartCommand();
            foreach (CommandParameter commandParameter in command.Parameters)
            {
                parameter = commandParameter;
                // Names match ordinally and case-insensitively, so "validate" is accepted.
                if (!parameter.Name.EqualsOrdinalIgnoreCase("Validate"))
                    continue;
                bool validate;
                // bool.TryParse accepts "True" or "false" in any case; anything else leaves the
                // flag unchanged.
                if (bool.TryParse(parameter.Value.ToString(), out validate))
                {
                    nodeCommand.Validate = validate;
                }
            }
            return nodeCommand;
        }
    }
}
