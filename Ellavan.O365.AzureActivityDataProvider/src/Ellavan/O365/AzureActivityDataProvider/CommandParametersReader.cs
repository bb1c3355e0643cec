/*
 * Turns a command's named parameters into a CommandParametersContainer, then loads Azure AD
 * configuration for the monitoring plan and scope ids it found. Names match case-insensitively and
 * unknown names are skipped. If a name repeats, the last value wins, because each match overwrites
 * the same field.
 */
using System;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureActivityDataProvider.CoreTransport;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureActivityDataProvider
{
    internal sealed class CommandParametersReader : ICommandParametersReader
    {
        private readonly int _defaultBatchSize = 1000;
        #region ICommandParametersReader Members

        public CommandParametersContainer ReadCommandParameters(Command command)
        {
            var result = new CommandParametersContainer();
            foreach (var parameter in command.Parameters)
            {
                if (parameter.Name.EqualsOrdinalIgnoreCase("ManagedObjectGuid"))
                {
                    // Guid.Parse throws FormatException on a malformed value, which aborts the
                    // whole read rather than skipping this parameter.
                    result.MonitoringPlan = Guid.Parse(parameter.Value.ToString());
                    continue;
                }

                if (parameter.Name.EqualsOrdinalIgnoreCase("ScopeItemGuid"))
                {
                    result.ScopeId = Guid.Parse(parameter.Value.ToString());
                    continue;
                }

                if (parameter.Name.EqualsOrdinalIgnoreCase("TeamsCookie"))
                {
                    result.Cookie = TeamsCommonCookie.Deserialize(parameter.Value.ToString());
                    continue;
                }

                if (parameter.Name.EqualsOrdinalIgnoreCase("batchSize"))
                {
                    // Convert.ToInt32 accepts a number or a numeric string, so "500" gives 500; a
                    // non-numeric string throws.
                    result.BatchSize = Convert.ToInt32(parameter.Value);
                    continue;
                }

                if (parameter.Name.EqualsOrdinalIgnoreCase("dataFrom"))
                {
                    DateTime dataFrom;
                    // A value that fails ISO 8601 parsing is ignored instead of failing the
                    // command, so From keeps whatever value the new container started with.
                    if (DateTimeFunctions.TryParceIso8601String(parameter.Value.ToString(), out dataFrom))
                    {
                        result.From = dataFrom;
                    }
                }
            }
            
            // Runs after the loop, so a missing "ManagedObjectGuid" or "ScopeItemGuid" reaches the provider as
            // Guid.Empty.
            var configProvider = new AzureAdConfigurationProvider(result.MonitoringPlan, result.ScopeId);
            result.Configuration = configProvider.GetConfiguration();

            return result;
        }

        #endregion
    }
}
