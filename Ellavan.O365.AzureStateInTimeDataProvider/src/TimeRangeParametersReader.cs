/*
 * Turns command parameters into a TimeRangeCommand. Each parameter name is compared ordinally and
 * case-insensitively with two looked-up names, and a match has its value parsed from ISO 8601 into
 * the lower or upper bound. Parameters with any other name are ignored.
 */
using Ellavan.Auditing.Services;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services.Time;
using Ellavan.CoreTransport.Services;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;
using System;
using System.Diagnostics;

internal sealed class TimeRangeParametersReader : CommandParametersReader
{
	protected override CommonCommand Create(Command message)
	{
		var listCommand = new TimeRangeCommand();

		foreach (var commandParameter in message.Parameters)
		{
			if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(commandParameter.Name, AttributeNames.Lookup2(470876250)))
			{
				DateTime startDT;
				// A value that fails to parse is logged and skipped, so that bound keeps its
				// earlier value; if a name repeats, the last valid value wins.
				if (!DateTimeFunctions.TryParceIso8601String(((object)commandParameter.Value).ToString(), out startDT))
				{
					Trace.TraceError(string.Format(AttributeNames.Lookup2(470876239), commandParameter.Value));
					continue;
				}

				listCommand.SetLowerBound(startDT);
			}
			else if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(commandParameter.Name, AttributeNames.Lookup2(470876174)))
			{
				DateTime endDT;
				if (!DateTimeFunctions.TryParceIso8601String(((object)commandParameter.Value).ToString(), out endDT))
				{
					Trace.TraceError(string.Format(AttributeNames.Lookup2(470876239), commandParameter.Value));
					continue;
				}

				listCommand.SetUpperBound(endDT);
			}
		}

		return listCommand;
	}
}
