using System;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport
{
    public class DirectoryObjectCommandReader : CommandParametersReader
    {
        protected override CommonCommand Create(Command command)
        {
            CommandParameter parameter = default(CommandParameter);
            DateTime dateTime;
            var nodeCommand = new TimestampedCommand();
            foreach (CommandParameter commandParameter in command.Parameters)
            {
                parameter = commandParameter;
                // Names match ordinally and case-insensitively; every parameter other than
                // SessionTime is ignored.
                if (!parameter.Name.EqualsOrdinalIgnoreCase("SessionTime"))
                    continue;
                // A value that fails ISO 8601 parsing is skipped silently, leaving the timestamp
                // unset. If SessionTime repeats, the last parsable value wins.
                if (DateTimeFunctions.TryParceIso8601String(parameter.Value.ToString(), out dateTime))
                {
                    nodeCommand.SetTimestamp(dateTime);
                }
            }

            return nodeCommand;
        }
    }
}
