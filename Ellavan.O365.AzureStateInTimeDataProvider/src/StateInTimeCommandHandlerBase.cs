/*
 * Base for handlers that return snapshot data in batches, with a serialized cookie carrying the
 * position between calls. The first call has no cookie and builds one from the command's
 * timestamp, monitoring plan and scope item; later calls deserialize the cookie the previous
 * response returned. Subclasses fill each batch through ReadNodes, which may update the cookie
 * before it is serialized.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.O365.AzureStateInTimeDataProvider;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;

abstract class StateInTimeCommandHandlerBase : CommandHandler
{
    protected abstract IEnumerable<IACNode> ReadNodes(StateInTimeCookie cookie, int batchSize);

    protected override DataResponse CreateResponseCore(Command command, System.Threading.CancellationToken cancellationToken)
    {
        Trace.TraceInformation("Executing {0} command", command.Name);
        var commandParameters = new DirectoryObjectCommandReader().Read(command);

        return CreateResponseInternal(commandParameters as TimestampedCommand);
    }

    public override Lifetime Lifetime => Lifetime.User;

    private DataResponse CreateResponseInternal(TimestampedCommand command)
    {
        var result = ACNodeFactory.CreateNode(KnownActions.ItemProcessed, KnownActions.Item);

        StateInTimeCookie cookie = null;
        if (command.Cookie != null)
            cookie = SerializeHelper.Deserialize<StateInTimeCookie>(command.Cookie);
        else
        {
            cookie = new StateInTimeCookie()
            {
                Session = command.GetTimestamp(),
                MonitoringPlan = command.MonitoringPlan,
                ScopeItem = command.ScopeItem
            };
        }

        foreach (var node in ReadNodes(cookie, command.BatchSize))
            result.AddChild(node);

        // A batch that reaches BatchSize means more may follow, so the cookie goes into the
        // response; e.g. BatchSize 100 with exactly 100 items yields a full batch, and one more
        // call returns an empty one.
        var gotFullBatch = result.ChildCount >= command.BatchSize;
        NodeHelper.SetBoolAttribute(result, gotFullBatch);
        if (gotFullBatch)
            NodeHelper.SetBinaryAttribute(result, SerializeHelper.Serialize<StateInTimeCookie>(cookie));

        return new DataResponse(result, gotFullBatch);
    }
}
