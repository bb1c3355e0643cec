/*
 * Turns a command's parameters into a serialized sessions cookie, plus that plan's container
 * configuration when a monitoring plan is named. Each parameter name is matched case-insensitively
 * against four resource strings. The matching value sets the plan id, the start or end of the time
 * range, or the batch size, and unmatched names are ignored. Dates that fail to parse are traced
 * as errors and left unset rather than failing the command.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.StateInTimeDataProvider;
using Ellavan.ADA.StateInTimeDataProvider.CoreTransport;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;

internal sealed class CommandParametersReader : ICommandParametersReader
{
    public CommandParametersContainer ReadCommandParameters(Command command)
    {
        SessionsCookie cookie = new SessionsCookie();
        CommandParametersContainer container;
        // A repeated parameter overwrites the earlier value, so the last one that parses wins.
        foreach (CommandParameter parameter in command.Parameters)
        {
            if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(parameter.Name, ResourceStrings.GetString(-655395684)))
            {
                // new Guid throws on text that is not a GUID, so a bad plan id ends the whole
                // read.
                cookie.MonitoringPlanId = new Guid(((object)parameter.Value).ToString());
            }
            else if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(parameter.Name, ResourceStrings.GetString(-655396295)))
            {
                DateTime from;
                if (!Ellavan.Common.Services.Time.DateTimeFunctions.TryParceIso8601String(((object)parameter.Value).ToString(), out from))
                {
                    Trace.TraceError(string.Format(ResourceStrings.GetString(-655395670), (object)parameter.Value));
                }
                else
                {
                    cookie.From = from;
                }
            }
            else if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(parameter.Name, ResourceStrings.GetString(-655396298)))
            {
                DateTime to;
                if (!Ellavan.Common.Services.Time.DateTimeFunctions.TryParceIso8601String(((object)parameter.Value).ToString(), out to))
                {
                    Trace.TraceError(string.Format(ResourceStrings.GetString(-655395670), (object)parameter.Value));
                }
                else
                {
                    cookie.To = to;
                }
            }
            else if (Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(parameter.Name, ResourceStrings.GetString(-655395607)))
            {
                // Convert.ToInt32 throws on non-numeric or out-of-range values instead of tracing
                // them the way the date branches do.
                cookie.BatchSize = global::System.Convert.ToInt32((object)parameter.Value);
            }
        }

        // The cookie is serialized before the configuration lookup, so it carries only the parsed
        // parameters.
        container = new CommandParametersContainer()
        {
            Cookie = SerializeHelper.Serialize<SessionsCookie>(cookie)
        };
        // An absent or empty plan id leaves CommonContainerConfiguration unset instead of querying
        // storage.
        if (cookie.MonitoringPlanId != Guid.Empty)
        {
            CommonContainerConfiguration configuration = SnapshotStorage.GetContainerConfiguration(cookie.MonitoringPlanId);
            container.CommonContainerConfiguration = configuration;
        }

        return container;
    }
}
