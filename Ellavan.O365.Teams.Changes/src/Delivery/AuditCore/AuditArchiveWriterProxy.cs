using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Utils;
using System;
using System.Threading;

namespace Ellavan.O365.Teams.Changes.Delivery.AuditCore
{
    /// <summary>
    /// Acts as a proxy (intermediary) to the AuditCore <c>AuditArchiveWriter</c>, provides a retry helper for <c>busy</c> error handling and retry mechanism.
    /// </summary>
    /// <seealso cref="RetryHelper"/>
    public class AuditArchiveWriterProxy : IAuditArchiveGenericWriter
    {
        /// <summary>
        /// Only this HResult counts as busy, and only busy errors are retried. Any other failure
        /// passes straight through on the first attempt.
        /// </summary>
        private const int ACE_E_SERVER_TOOBUSY = unchecked((int)0x80040703);

        private readonly IAuditArchiveGenericWriter _writer;
        private readonly CancellationToken _cancellationToken;
        private readonly RetryHelper _retryHelper;

        /// <summary>
        /// Constructs an instance using the specified <paramref name="writer"/>, retry helper settings and a cancellation token.
        /// </summary>
        /// <param name="writer">The audit archive writer to be used for sending activity records.</param>
        /// <param name="settings">The audit archive settings to be used for the retry mechanism.</param>
        /// <param name="cancellationToken">The cancellation token to be used to cancel this execution.</param>
        /// <exception cref="ArgumentNullException">Either audit archive <paramref name="writer"/> or audit archive <paramref name="settings"/> are null.</exception>
        public AuditArchiveWriterProxy(IAuditArchiveGenericWriter writer, AuditArchiveSettings settings, CancellationToken cancellationToken)
        {
            // The writer is checked first, so when both arguments are null the exception names
            // writer.
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            _cancellationToken = cancellationToken;
            if (settings is null)
                throw new ArgumentNullException(nameof(settings));
            // The predicate, count, delay and multiplier are all fixed here, so every operation on
            // this proxy shares the same retry policy.
            _retryHelper = new RetryHelper(IsCoreServiceBusyError, settings.RetryCount, settings.RetryDelayMilliseconds, settings.RetryDelayMultiplier);
        }

        #region Implementation of IAuditArchiveWriter

        /// <inheritdoc />
        public string PutOneRecord(IACNode node)
        {
            // The lambda closes over node, so every retry sends the same node instance again.
            return _retryHelper.Execute(() => _writer.PutOneRecord(node), _cancellationToken);
        }

        #endregion

        #region Implementation of IAuditArchiveBulkContainerFactory

        /// <inheritdoc />
        public IACNode MakeRecordsBulkContainer()
        {
            return _retryHelper.Execute(() => _writer.MakeRecordsBulkContainer(), _cancellationToken);
        }

        #endregion

        #region Implementation of IAuditArchiveBulkWriter
        /// <inheritdoc />
        public void PutRecordsBulk(IACNode containerNode)
        {
            // A retry sends the same container again. That is fine only when a failed busy put did
            // not partly keep its records.
            _retryHelper.Execute(() => _writer.PutRecordsBulk(containerNode), _cancellationToken);
        }
        #endregion

        /// <summary>
        /// Checks whether the cause of the error is core service <c>busy</c> error.
        /// </summary>
        /// <param name="ex">Exception to be checked.</param>
        /// <returns><c>true</c> if ACE_E_SERVER_TOOBUSY error is detected in the provided exception <paramref name="ex" />, otherwise returns <c>false</c>.</returns>
        public bool IsCoreServiceBusyError(Exception ex)
        {
            // Exceptions that are not Hrx, null included, give false. An inner
            // Hrx is not looked at, so a wrapped busy error is not retried.
            return (ex as Hrx)?.ErrorCode == ACE_E_SERVER_TOOBUSY;
        }

    }
}
