/*
 * Copies audit records into an archive by wrapping a generic bulk copier, which drives the
 * iteration and writing, and supplying the per-record step. For each record, nodes are built
 * through a classification decorator around the injected node builder. They are attached as
 * children of the transaction node that the inner copier passes in, and the count of attached
 * nodes is returned to it. The start and end hooks do nothing. The bulk node count is read and
 * written straight through to the inner copier.
 */
using System;
using Common.Logging;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.SharePoint.Interfaces;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using static Ellavan.Spa.Common.Core.Delegates;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

internal sealed class AuditRecordBulkCopier : IAuditArchiveBulkDataCopier<AuditRecord>
{
    private static readonly ILog Log = LogManager.GetCurrentClassLogger();

    private readonly Guid _auditSummaryPlanObjectId;
    private readonly IManagedObject _mo;
    private readonly string _monitoringPlanName;
    private readonly Func<string> _summaryFolderPathResolver;
    private readonly Ellavan.Common.AuditCore.AuditArchive.Interfaces.ICreationPolicy<IACNode> _nodeBuilder;
    private readonly AuditArchiveBulkDataCopier<AuditRecord> _innerCopier;
    private readonly IUserAgentProcessor<string> _userAgentProcessor;
    private readonly SharePointServiceProvider _serviceProvider;

    public AuditRecordBulkCopier(Guid auditSummaryPlanObjectId,
        IManagedObject mo,
        string monitoringPlanName,
        Func<string> summaryFolderPathResolver,
        IAuditArchiveGenericWriter auditArchiveWriter,
        Ellavan.Common.AuditCore.AuditArchive.Interfaces.ICreationPolicy<IACNode> nodeBuilder,
        TryGetNextRecordStrategy<AuditRecord> getNextRecordStrategy,
        IUserAgentProcessor<string> userAgentProcessor,
        SharePointServiceProvider serviceProvider)
    {
        // Only the managed object and the node builder are checked for null; the other arguments
        // are stored as given.
        _mo = Throw.IfNullElseReturn(mo);
        _nodeBuilder = Throw.IfNullElseReturn(nodeBuilder);
        _auditSummaryPlanObjectId = auditSummaryPlanObjectId;
        _monitoringPlanName = monitoringPlanName;
        _summaryFolderPathResolver = summaryFolderPathResolver;
        _userAgentProcessor = userAgentProcessor;
        _serviceProvider = serviceProvider;

        // The writer and the next-record strategy are used only by the inner copier, so this class
        // holds no direct reference to them.
        _innerCopier = new AuditArchiveBulkDataCopier<AuditRecord>(auditArchiveWriter, getNextRecordStrategy);
    }

    public void StartOperations()
    {
    }

    public void Copy(IDataSetReader<AuditRecord> records, CancellationToken token)
    {
        // Only the record and the transaction node reach node building; the cancellation token is
        // handled by the inner copier alone.
        _innerCopier.Copy(records, (transaction, record, cancellationToken) => BuildAndSaveNodes(record, transaction), token);
    }

    public int BulkNodeCount
    {
        get => _innerCopier.BulkNodeCount;
        set => _innerCopier.BulkNodeCount = value;
    }

    public void EndOperations()
    {
    }

    /// <summary>
    /// Returns how many child nodes were attached for this record. For example, a factory that
    /// yields three nodes gives 3, and an empty sequence gives 0.
    /// </summary>
    private int BuildAndSaveNodes(AuditRecord record, IACNode transaction)
    {
        var numberOfRecordNodes = 0;

        // A new decorator is built for every record and tagged with the current sub-product code.
        var policy = new RecordNodeBuilderClassificationDecorator(_nodeBuilder, Log)
            {ProductId = ProductInfo.Get().SubProductCode};

        // The summary folder path resolver is invoked once per record, so any change in the path
        // it returns applies to the next record.
        foreach (var child in AuditNodeFactory.CreateAuditNodes(
            record,
            _auditSummaryPlanObjectId,
                _mo,
                _monitoringPlanName,
                _summaryFolderPathResolver(),
                policy,
                _userAgentProcessor,
                _serviceProvider).AsSafeEnumerable())
        {
            transaction.AddChild(child);
            numberOfRecordNodes++;
        }

        return numberOfRecordNodes;
    }
}
