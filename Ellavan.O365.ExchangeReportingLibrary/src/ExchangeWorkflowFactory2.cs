/*
 * Builds two reporting workflows, one for Exchange Online changes and one for mailbox audit data.
 * Each fills a TextSettings with paths and resource texts and passes it to
 * ExchangeWorkflowFactory.BuildWorkflow, together with a dump-info source, a change-to-node
 * converter, an XSLT pack and an exception handler. Both sources find dump files by walking every
 * scope item in the configuration and listing the change dump files under that item's data path.
 * The path manager type chosen for each workflow decides which directory tree is read. The
 * file-path helpers use the same per-scope walk but return bare paths.
 */
using Ellavan.O365.ExchangeOnline;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.O365.ExchangeOnline.Conveyor.AuditCore;
using Ellavan.O365.ExchangeOnlineResources;
using System;
using System.Collections.Generic;
using Ellavan.O365.MailboxAudit;
using Ellavan.O365.MailboxAudit.Repository;
using Ellavan.O365.MailboxAudit.NodeConverters;
using Ellavan.O365.ExchangeReportingLibrary;

internal sealed class ExchangeWorkflowFactory2
{
    private readonly CommonContainerConfiguration _configuration;
    private readonly ICollectorEventLogger _eventLogger;

    public ExchangeWorkflowFactory2(CommonContainerConfiguration configuration,
        ICollectorEventLogger eventLogger)
    {
        _configuration = configuration;
        _eventLogger = eventLogger;
    }

    public IWorkflow CreateExchangeWorkflow(bool dryRun)
    {
        // Container-level paths come from the audit system container id and the short-term archive
        // path; here they supply the summary data and email working directories.
        var pathManager = new RepositoryContainerPathManager(_configuration.AuditSystemSettings.ContainerId,
            _configuration.CommonSettings.AuditArchive.ShortTermArchivePath);

        var textSettings = new TextSettings();
        textSettings.SetFirstValue(pathManager.GetSummaryDataPath());
        textSettings.SetSixthValue(pathManager.GetEmailWorkingDirectory());
        textSettings.SetSecondValue(MessageResources.GetErrorText());
        textSettings.SetThirdValue(ResourceStrings.GetString(1280406061));
        textSettings.SetFourthValue(MessageResources.GetWarningText());
        textSettings.SetFifthValue(ReportResources.GetSenderText());

        var tools = new ExchangeWorkflowFactory(_configuration.AuditSystemSettings, _configuration.CommonSettings);

        // GetExchangeDumpInfos is passed as a method group rather than called, so the files are
        // listed only when the delegate is invoked, not while the workflow is being built.
        return tools.BuildWorkflow(dryRun,
            textSettings,
            GetExchangeDumpInfos,
            new ExchangeOnlineChangeToNodeConverter(_configuration.CommonSettings.Meta.ProductId),
            XsltPack.ExchangeOnlineReport,
            new WorkflowExceptionHandler(_eventLogger, null, CollectorResources.EventSource));
    }

    public IWorkflow CreateMailboxAuditWorkflow(bool dryRun)
    {
        // The mailbox audit path manager is used here, so both the first and sixth settings values
        // below get the mailbox audit summary data path.
        var pathManager = new MailboxAuditRepositoryContainerPathManager(_configuration.AuditSystemSettings.ContainerId,
            _configuration.CommonSettings.AuditArchive.ShortTermArchivePath);

        var textSettings = new TextSettings();
        textSettings.SetFirstValue(pathManager.GetSummaryDataPath());
        textSettings.SetSixthValue(pathManager.GetSummaryDataPath());
        textSettings.SetSecondValue(MessageResources.GetFooterText());
        textSettings.SetThirdValue(ResourceStrings.GetString(1280406131));
        textSettings.SetFourthValue(MessageResources.GetBodyText());
        textSettings.SetFifthValue(ReportResources.GetHeadingText());

        var tools = new ExchangeWorkflowFactory(_configuration.AuditSystemSettings, _configuration.CommonSettings);

        // The converter is built with the mailbox audit product id, not the Exchange product id
        // used by the other workflow.
        return tools.BuildWorkflow(dryRun,
            textSettings,
            GetMailboxAuditDumpInfos,
            new MailboxAuditChangeToNodeConverter(_configuration.CommonSettings.Meta.MailboxAuditProductId),
            XsltPack.MailboxAuditReport,
            new WorkflowExceptionHandler(_eventLogger, null, CollectorResources.EventSource));
    }

    protected IEnumerable<DumpInfo> GetExchangeDumpInfos()
    {
        var archivePath = _configuration.CommonSettings.AuditArchive.ShortTermArchivePath;
        // For each scope item id, the data path is that object's folder under the short-term
        // archive.
        return CollectDumpInfos(item => new RepositoryPathManager(item, archivePath).GetDataPath());
    }

    protected IEnumerable<DumpInfo> GetMailboxAuditDumpInfos()
    {
        var archivePath = _configuration.CommonSettings.AuditArchive.ShortTermArchivePath;
        // The same walk as the Exchange source, but folders are resolved by the mailbox audit path
        // manager, so a different directory tree is read.
        return CollectDumpInfos(item => new MailboxAuditRepositoryPathManager(item, archivePath).GetDataPath());
    }

    /// <summary>
    /// The result is built into a list, so the files are listed once per call, with one DumpInfo
    /// per file pairing its path with the scope item whose settings apply. With no scope items or
    /// no files, the list is empty rather than null.
    /// </summary>
    protected IEnumerable<DumpInfo> CollectDumpInfos(Func<Guid, string> pathProvider)
    {
        var result = new List<DumpInfo>();
        foreach (var item in _configuration.ScopeCommonSettings)
        {
            var manager = new ChangeDumpRepositoryManager(pathProvider(item.Id));
            foreach (var opFilePair in manager.GetFiles())
            {
                result.Add(new DumpInfo
                {
                    DumpPath = opFilePair,
                    ItemSettings = item
                });
            }
        }

        return result;
    }

    protected IEnumerable<string> GetExchangeFilePaths()
    {
        var archivePath = _configuration.CommonSettings.AuditArchive.ShortTermArchivePath;
        return CollectFilePaths(
            managedObjectId => new RepositoryPathManager(managedObjectId, archivePath).GetDataPath());
    }

    protected IEnumerable<string> GetMailboxAuditFilePaths()
    {
        var archivePath = _configuration.CommonSettings.AuditArchive.ShortTermArchivePath;
        return CollectFilePaths(
            managedObjectId => new MailboxAuditRepositoryPathManager(managedObjectId, archivePath).GetDataPath());
    }

    /// <summary>
    /// Uses the same per-scope walk as CollectDumpInfos, but it merges all files into one list
    /// without the owning scope item, so a path cannot be traced back to its item.
    /// </summary>
    protected IEnumerable<string> CollectFilePaths(Func<Guid, string> workingDirectoryProvider)
    {
        var result = new List<string>();
        foreach (var item in _configuration.ScopeCommonSettings)
        {
            var pathManager = new ChangeDumpRepositoryManager(
                workingDirectoryProvider(item.Id));

            result.AddRange(pathManager.GetFiles());
        }

        return result;
    }
}
