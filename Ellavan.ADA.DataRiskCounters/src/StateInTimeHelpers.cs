/*
 * Compares the collector's current state-in-time configuration with a previously saved one to find
 * containers whose zero session has changed. MergeSessionConfiguration produces fresh session
 * records, while SelectNewContainers returns the current container entries themselves. Both ignore
 * containers whose zero-session identifier is empty, and neither modifies its inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.DataRiskCounters;
using Ellavan.ADA.StorageAuditConfiguration;

internal static class StateInTimeHelpers
{
    /// <summary>
    ///     Creates new configuration including last sessions identified for accumulated containers
    /// </summary>
    internal static StateInTimeSessionConfiguration MergeSessionConfiguration(
        StateInTimeSessionConfiguration accumulatedConfiguration,
        StateInTimeStateConfiguration configuration)
    {
        var output = new StateInTimeSessionConfiguration();

        foreach (var dbContainer in configuration.DatabaseContainers)
        {
            // skip containers which have no sessions
            if (dbContainer.ZeroSessionIdentificator == Guid.Empty)
                continue;

            var foundConfiguration =
                accumulatedConfiguration.Configuration.FirstOrDefault(cont =>
                    cont.ContainerId == dbContainer.ContainerGuid);
            if (foundConfiguration != null)
            {
                // A saved record with the same session identifier means nothing changed, so the
                // container is left out of the output rather than copied over.
                if (foundConfiguration.Session.SessionId == dbContainer.ZeroSessionIdentificator)
                    continue; // skip since there is no changes with sessions
            }

            var configContainer = new StateInTimeContainerConfiguration
            {
                ContainerId = dbContainer.ContainerGuid
            };
            configContainer.Session.SessionId = dbContainer.ZeroSessionIdentificator;
            // This requires a session whose identifier equals the zero-session identifier;
            // otherwise First throws InvalidOperationException.
            configContainer.Session.SessionTime =
                dbContainer.Sessions.First(sess => sess.Identificator == dbContainer.ZeroSessionIdentificator)
                    .SessionDateTime;
            output.Configuration.Add(configContainer);
        }

        return output;
    }

    /// <summary>
    ///     Returns containers which has been changed since last saved snapshot
    /// </summary>
    internal static ICollection<StateInTimeContainerInfo> SelectNewContainers(
        StateInTimeStateConfiguration accumulatedConfiguration, StateInTimeStateConfiguration configuration)
    {
        var output = new List<StateInTimeContainerInfo>();

        foreach (var dbContainer in configuration.DatabaseContainers)
        {
            // skip containers which have no sessions
            if (dbContainer.ZeroSessionIdentificator == Guid.Empty)
                continue;

            var foundContainer =
                accumulatedConfiguration.DatabaseContainers.FirstOrDefault(ci =>
                    ci.ContainerGuid == dbContainer.ContainerGuid);
            if (foundContainer != null)
            {
                // A previously known container is returned only when its zero session changed: for
                // example, a saved session A and a current session B returns the container, while
                // A and A skips it. A container not seen before is added below.
                if (foundContainer.ZeroSessionIdentificator != dbContainer.ZeroSessionIdentificator)
                    output.Add(dbContainer);

                continue;
            }

            output.Add(dbContainer);
        }

        return output;
    }
}
