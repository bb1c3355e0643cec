// Missing from the tree; written from their callers (ServiceHost, RequestProcessor): the worker
// that ServiceHost starts, the alive signal its watchdog sends, and the handlers of the report
// commands that RequestProcessor's dispatcher creates.
using System;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services.Threading;
using EllaVan.CommonHelper;
using EllaVan.CommonReports;

/// <summary>Starts the request processor: the broker service and its report commands.</summary>
internal sealed class ReportWorkerService
{
    private readonly RequestProcessor processor = new RequestProcessor();

    public void Start()
    {
        processor.StartListening();
    }
}

/// <summary>
/// Stamps the worker's node in the store with the time of each alive signal (UTC, ISO form).
/// </summary>
internal sealed class NotificationSenderStatus : IWatchdogSignal
{
    private const string StatusNodePath = "\\ReportWorkerService\\";
    private readonly IConfigServer configServer;

    public NotificationSenderStatus(IConfigServer configServer)
    {
        this.configServer = configServer;
    }

    public void SignalAlive()
    {
        var node = ACNodeFactory.CreateNode("ReportWorkerService");
        node.SetPath(StatusNodePath);
        node.SetAttribute("AliveTime", IsoDateTimeParser.ToString(DateTime.UtcNow));
        configServer.Store(node, EnumStoreMode.CreatePath);
    }
}

/// <summary>
/// "RunSubscription" (SubscriptionId, From, To) runs the subscription's report for that window;
/// any other command is refused.
/// </summary>
internal sealed class ReportCommandHandlerFactory : CommandHandlerCreator
{
    public const string RunSubscription = "RunSubscription";
    private readonly IReportService reports;

    public ReportCommandHandlerFactory(IReportService reports)
    {
        this.reports = reports;
    }

    public override CommandHandler CreateCommandHandler(Command command)
    {
        return new ReportCommandHandler(reports);
    }

    private sealed class ReportCommandHandler : CommandHandler
    {
        private readonly IReportService reports;

        public ReportCommandHandler(IReportService reports)
        {
            this.reports = reports;
        }

        protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
        {
            if (command.Name != RunSubscription)
                throw new NotSupportedException("Unknown command: " + command.Name);
            var window = new CommandMapper().Map(command);
            var interval = reports.Run(window);
            var node = ACNodeFactory.CreateNode("Report");
            node.SetAttribute("SubscriptionId", window.GetRecordId().ToString());
            if (interval != null)
            {
                node.SetAttribute("From", IsoDateTimeParser.ToString(interval.From.ToUniversalTime()));
                node.SetAttribute("To", IsoDateTimeParser.ToString(interval.To.ToUniversalTime()));
            }
            return new DataResponse(node);
        }
    }
}
