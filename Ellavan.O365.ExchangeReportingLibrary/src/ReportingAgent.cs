/*
 * Assembles the reporting workflows for two audit sources: Exchange Online change data and mailbox
 * audit data. CollectorWorkflowFactory fills a TextSettings object for one source with a data
 * path, message texts and a completed-dump filter. It hands that object to ExchangeWorkflowFactory
 * together with a dump enumerator, a converter, an XSLT pack and an exception handler. That
 * factory returns a composite workflow of three stages in order: clearing leftover buffer files,
 * reading the collected dumps sorted by modification time into a summary report handler, and
 * deleting the processed dumps. MailboxWorkflowExecutor gets its workflow from a separate
 * MailboxWorkflowBuilder each time one is requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.Conveyor.AuditCore;
using Ellavan.O365.ExchangeReportingLibrary;
using Ellavan.O365.MailboxAudit;
using Ellavan.O365.MailboxAudit.NodeConverters;
using Ellavan.O365.ExchangeOnlineResources;

/// <summary>
/// Turns one source's settings and dump list into a runnable composite workflow. The audit-system
/// settings supply the report recipients, container and license identity, and the common settings
/// supply the e-mail notification settings.
/// </summary>
internal sealed class ExchangeWorkflowFactory
{
    private readonly AuditSystemCommonSettings auditSystem;
    private readonly CommonSettings commonSettings;

    public ExchangeWorkflowFactory(AuditSystemCommonSettings auditSystem, CommonSettings commonSettings)
    {
        this.auditSystem = auditSystem;
        this.commonSettings = commonSettings;
    }

    /// <summary>
    /// The TextSettings slots are read by position: first is the buffer data path, second goes to
    /// the buffer repository, third is the completed-dump filter and also the handler name, fourth
    /// is the CSV file name prefix, fifth is the mail subject template and sixth is the CSV files
    /// path. Stages run in the order they are added, so leftover buffers are cleared before new
    /// data is buffered, and dumps are deleted only after the report stage.
    /// </summary>
    internal IWorkflow BuildWorkflow(bool isReportingAgent, TextSettings assembleSettings,
        Func<IEnumerable<DumpInfo>> getBufferDumpItems, IAuditDataToNodeConverter<Change> converter, XsltPack xsltPack, IWorkflowExceptionHandler exceptionHandler)
    {
        Trace.TraceInformation("Assembling workflow");
        DateTime fileCreateTime = DateTime.UtcNow;

        // Copying the enumerator's result into a list fixes the set of dumps at build time, so the
        // provider and the final delete stage act on the same dumps even if new ones are written
        // while the workflow runs.
        var dumpsToProcess = new List<DumpInfo>();
        dumpsToProcess.AddRange(getBufferDumpItems());
        Trace.TraceInformation("Dumps collected");
        dumpsToProcess.ForEach(d => Trace.TraceInformation(d.DumpPath));

        var workflow = new CompositeWorkflow();
        var bufferRepository = new BufferRepositoryManager(
            assembleSettings.GetFirstValue(),
            assembleSettings.GetSecondValue());
        var contextPath = new BufferContextPathCreator(assembleSettings.GetFirstValue());
        var completedWorkflow = CreateCompletedDumpsWorkflow(bufferRepository, contextPath, assembleSettings.GetThirdValue());
        workflow.AddWorkflow(completedWorkflow);

        // The buffer file name is derived from the UTC time taken at the start of the build, not
        // from the time the stage runs.
        string filePath = bufferRepository.CreateFilePath(fileCreateTime);
        // Dumps are read with a retrying binary reader and merged in order of each change's
        // Subject.ModificationTime. SafeDelete is passed in as the provider's delete action.
        var auditDataProvider = new SortedDumpsCompletedAuditDataProvider<Change, DateTime>(
                dumpsToProcess,
                SerializableCollectionStorageReaderFactory<Change>.CreateRetryBinaryReader,
                item => item.Subject.ModificationTime,
                new DateTimeComparer(),
                new AuditDataDumpInfoUpdater(),
                DumpInfoServices.SafeDelete,
                null
            );
        var workflowBuilder = new BinaryBufferedWorkflowBuilder<Change>(filePath, contextPath, auditDataProvider,
            exceptionHandler);
        workflowBuilder.Handlers.Add(CreateHandler(isReportingAgent,
            assembleSettings.GetThirdValue(),
            assembleSettings.GetFifthValue(),
            assembleSettings.GetFourthValue(), converter, xsltPack, assembleSettings.GetSixthValue()));
        workflow.AddWorkflow(workflowBuilder.CreateWorkflow());

        Trace.TraceInformation("Updating dumps start");
        dumpsToProcess.ForEach(d => Trace.TraceInformation(d.DumpPath));
        // Runs after the report stage and removes the dumps captured in dumpsToProcess, not any
        // dump written after the build.
        var updateDumpsWorkflow = new Workflow(new ActionWorkItem(() => DumpInfoServices.SafeDelete(dumpsToProcess)), true);
        workflow.AddWorkflow(updateDumpsWorkflow);

        return workflow;
    }

    /// <summary>
    /// The buffer file list is taken and logged when the workflow is built, but the files are
    /// deleted only when the workflow runs, so files that appear in between are left alone. The
    /// context file for the completed-dump filter is deleted whether or not leftover files were
    /// found.
    /// </summary>
    private static Workflow CreateCompletedDumpsWorkflow(BufferRepositoryManager bufferRepository, IBufferContextPathCreator contextPathCreator, string completedDumpFilter)
    {
        var pathList = bufferRepository.GetFiles();
        var workflow = new Workflow(true);

        if (pathList.Count > 0)
        {
            Trace.TraceInformation("Unfinished buffer files found:");

            pathList.ToList().ForEach(path => { Trace.TraceInformation(path); });
            workflow.AddWorkItem(new ActionWorkItem(() => { pathList.ToList().ForEach(FileHelper.DeleteFileSafe); }));
        }

        workflow.AddWorkItem(
            new ActionWorkItem(() => FileHelper.DeleteFileSafe(contextPathCreator.CreatePath(completedDumpFilter))));
        return workflow;
    }

    private AuditDataHandler<Change> CreateHandler(bool isReportingAgent, string auditUsers, string subjectTemplate,
        string csvFileName, IAuditDataToNodeConverter<Change> converter, XsltPack xsltPack, string csvFilesPath)
    {
        // A reporting agent reports incrementally; any other caller gets the WithoutActivity
        // state.
        var state = isReportingAgent
                ? CollectionState.Incremental
                : CollectionState.WithoutActivity;

        // The subject template is formatted with the container name as argument {0}, so a template
        // "Changes in {0}" with container "Sales" gives "Changes in Sales".
        var reportHandlerSettings = new ReportingHandlerSettings()
        {
            MailSubject = string.Format(subjectTemplate, auditSystem.ContainerName),
            State = state,
            EmailNotificationsSettings = commonSettings.EmailNotifications,
            SummaryReportRecipients = auditSystem.SummaryReportRecipients,
            AttachCsv = auditSystem.AttachDetailsAsCSV,
            CompressCsv = auditSystem.CompressAttachments,
            CsvFileNamePrefix = csvFileName
        };

        var licenseManager = new Ellavan.AuditCoreHelpers.LicenseHelper.LicenseManager(auditSystem.Id);

        // The handler's Name is the auditUsers argument, which BuildWorkflow fills from the third
        // settings slot, the completed-dump filter.
        var handler = new ExchangeSummaryReportHandler(reportHandlerSettings, licenseManager, converter, auditSystem.Id, auditSystem.ContainerId, xsltPack, csvFilesPath)
        {
            Name = auditUsers
        };

        return handler;
    }
}

/// <summary>
/// Passes the scope id and a fixed agent name to the base executor, and builds a new mailbox
/// changes workflow each time the base asks for one.
/// </summary>
internal sealed class MailboxWorkflowExecutor : SynchronizedWorkflowExecutor
{
    private readonly NombaOnlineSettings nombaSettings;
    private readonly ILogger logger;

    public MailboxWorkflowExecutor(NombaOnlineSettings nombaSettings, ILogger logger)
        : base(nombaSettings.ScopeSettings.Id, "ELLAVAN_REPORTING_AGENT_EXCHANGE_ONLINE_AUDITING")
    {
        this.nombaSettings = nombaSettings;
        this.logger = logger;
    }

    protected override IWorkflow CreateWorkflow()
    {
        var assembler = new MailboxWorkflowBuilder(nombaSettings, logger);
        return assembler.CreateChangesWorkflow();
    }
}

internal sealed class CollectorWorkflowFactory
{
    private readonly ExchangeOnlineSettings exchangeOnlineSettings;
    private readonly NombaOnlineSettings nombaSettings;
    private readonly ILogger logger;
    private readonly RepositoryPathManager changeRepositoryPathManager;
    private readonly MailboxAuditRepositoryPathManager mailboxRepositoryPathManager;

    public CollectorWorkflowFactory(ExchangeOnlineSettings exchangeOnlineSettings,
        NombaOnlineSettings nombaSettings, ILogger logger)
    {
        this.exchangeOnlineSettings = exchangeOnlineSettings;
        this.nombaSettings = nombaSettings;
        this.logger = logger;

        // Both path managers are built from the same scope id and short-term archive path in the
        // Exchange Online settings. Each source's data path is looked up through its own manager
        // type.
        changeRepositoryPathManager =
            new RepositoryPathManager(exchangeOnlineSettings.ScopeSettings.Id,
                exchangeOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath);
        mailboxRepositoryPathManager =
            new MailboxAuditRepositoryPathManager(exchangeOnlineSettings.ScopeSettings.Id,
                exchangeOnlineSettings.CommonSettings.AuditArchive.ShortTermArchivePath);
    }

    /// <summary>
    /// Builds the Exchange Online variant: change dumps from the change repository path, the
    /// Exchange Online converter and XSLT pack, and the audit-system and common settings from
    /// exchangeOnlineSettings.
    /// </summary>
    public IWorkflow CreateExchangeWorkflow(bool isReportingAgent)
    {
        var assembleSettings = new TextSettings();
        assembleSettings.SetFirstValue(changeRepositoryPathManager.GetDataPath());
        assembleSettings.SetSecondValue(MessageResources.GetErrorText());
        assembleSettings.SetThirdValue(Constants.FileNamesConstants.CompletedAuditDumpsFilter);
        assembleSettings.SetFourthValue(MessageResources.GetWarningText());
        assembleSettings.SetFifthValue(ReportResources.GetSenderText());
        var agent = new ExchangeWorkflowFactory(exchangeOnlineSettings.AuditSystemSettings, exchangeOnlineSettings.CommonSettings);

        return agent.BuildWorkflow(isReportingAgent, assembleSettings,
            EnumerateExchangeDumps,
            new ExchangeOnlineChangeToNodeConverter(exchangeOnlineSettings.CommonSettings.Meta.ProductId),
            XsltPack.ExchangeOnline,
            new WorkflowExceptionHandler(logger, exchangeOnlineSettings.ScopeSettings.Name, CollectorResources.EventSource)
        );
    }

    /// <summary>
    /// Builds the mailbox audit variant from the mailbox repository path and the nomba audit-system
    /// and common settings, with the mailbox audit converter, dump filter and XSLT pack.
    /// </summary>
    public IWorkflow CreateMailboxWorkflow(bool isReportingAgent)
    {
        var assembleSettings = new TextSettings();
        assembleSettings.SetFirstValue(mailboxRepositoryPathManager.GetDataPath());
        assembleSettings.SetSecondValue(MessageResources.GetFooterText());
        assembleSettings.SetThirdValue(Constants.FileNamesConstants.CompletedAuditMailboxDumpsFilter);
        assembleSettings.SetFourthValue(MessageResources.GetBodyText());
        assembleSettings.SetFifthValue(ReportResources.GetHeadingText());
        var agent = new ExchangeWorkflowFactory(nombaSettings.AuditSystemSettings, nombaSettings.CommonSettings);

        return agent.BuildWorkflow(isReportingAgent, assembleSettings,
            EnumerateMailboxDumps,
            new MailboxAuditChangeToNodeConverter(nombaSettings.CommonSettings.Meta.MailboxAuditProductId),
            XsltPack.Nomba,
            new MailboxAuditWorkflowExceptionHandler(logger, exchangeOnlineSettings.ScopeSettings.Name, CollectorResources.EventSource));
    }

    /// <summary>
    /// The file list is read when the method is called, but the Select is deferred, so DumpInfo
    /// objects are created only when the result is enumerated, which BuildWorkflow does once while
    /// building.
    /// </summary>
    protected IEnumerable<DumpInfo> EnumerateExchangeDumps()
    {
        var repository = new ChangeDumpRepositoryManager(changeRepositoryPathManager.GetDataPath());
        var dumpInfoList = repository.GetFiles().Select(file => new DumpInfo
        {
            DumpPath = file,
            ItemSettings = exchangeOnlineSettings.ScopeSettings
        });

        return dumpInfoList;
    }

    protected IEnumerable<DumpInfo> EnumerateMailboxDumps()
    {
        var repository = new ChangeDumpRepositoryManager(mailboxRepositoryPathManager.GetDataPath());
        var dumpInfoList = repository.GetFiles().Select(file => new DumpInfo
        {
            DumpPath = file,
            ItemSettings = exchangeOnlineSettings.ScopeSettings
        });

        return dumpInfoList;
    }

    /// <summary>
    /// Returns raw file paths from the change data path without wrapping them in DumpInfo.
    /// </summary>
    protected IEnumerable<string> GetExchangeFiles()
    {
        var path = changeRepositoryPathManager.GetDataPath();
        return new ChangeDumpRepositoryManager(path).GetFiles();
    }

    /// <summary>
    /// Same as GetExchangeFiles, but for the mailbox data path.
    /// </summary>
    protected IEnumerable<string> GetMailboxFiles()
    {
        var path = mailboxRepositoryPathManager.GetDataPath();
        return new ChangeDumpRepositoryManager(path).GetFiles();
    }
}
