/*
 * Creates a started command subscription that cancels the given source when a stop command reaches
 * this container and audited system; the caller owns the result and disposes it to detach.
 */
using Ellavan.Common.Services.Threading;
using System;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class DataCollectionCommandSubscriptionHelper
    {
        public static DataCollectionCommandSubscription CreateStopButtonSubscription(Guid containerId, Guid auditedSystemId, ICancellationTokenSource cancellationToken)
        {
            // Formatted with "B" (braces around the hyphenated Guid) because the policy compares
            // containers as strings.
            var subscription = new DataCollectionCommandSubscription(containerId.ToString("B"), auditedSystemId);
            subscription.Subscribe();

            subscription.ConfigurationChanged += (object sender, DataCollectionCommandEventArgs e) =>
            {
                // Any other command name is ignored.
                if(e.Command.Name == CommandsNames.STOP_COMMAND)
                {
                    Trace.TraceInformation("Stop command was found. Now deamon will be stoped.");
                    cancellationToken.Cancel();
                }
            };
            return subscription;
        }
    }
}
