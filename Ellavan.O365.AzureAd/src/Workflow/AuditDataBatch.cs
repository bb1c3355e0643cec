using System;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Workflow
{
    /// <summary>
    /// Wraps a batch so that its reader skips the changes the filter matches.
    /// </summary>
    internal class AuditDataBatch : IBookmarkBasedBatch<AzureAdChange>
    {
        private readonly IBookmarkBasedBatch<AzureAdChange> _innerBookmarkBasedBatch;
        private readonly Func<AzureAdChange, bool> _filter;

        public AuditDataBatch(IBookmarkBasedBatch<AzureAdChange> innerBookmarkBasedBatch,
            Func<AzureAdChange, bool> filter)
        {
            _innerBookmarkBasedBatch = innerBookmarkBasedBatch;
            _filter = filter;
        }

        private IBookmarkBasedReader<AzureAdChange> _batchReader;

        /// <summary>
        /// The reader is created on first access and reused, so every caller shares one read
        /// position.
        /// </summary>
        public IBookmarkBasedReader<AzureAdChange> BatchReader => _batchReader ??
                                                                  (_batchReader = new AuditDataBatchReader(
                                                                      _innerBookmarkBasedBatch.BatchReader,
                                                                      _filter));
    }
}
