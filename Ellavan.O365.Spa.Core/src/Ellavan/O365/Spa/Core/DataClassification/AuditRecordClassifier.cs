/*
 * Attaches data classification results to SharePoint audit records before they are passed on. Each
 * record is paired with an SpDocument when it is a SharePoint record of the matching item type.
 * The non-null documents go through the batched classification of the base class, and each
 * document's taxonomy list is then copied onto its record. Failures and cancellation are logged
 * and the records come back without new taxonomies, so collection goes on either way.
 */
using Ellavan.Common.DcLib;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.Core.DataClassification.HealthLog;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Provider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    /// <summary>
    /// Represents the audit record classifier for SharePoint documents. 
    /// Implements the <see cref="Ellavan.O365.Spa.Core.DataClassification.BaseDocumentClassifier" />
    /// Implements the <see cref="Ellavan.O365.Spa.Core.DataClassification.IAuditRecordClassifier" />
    /// </summary>
    /// <seealso cref="Ellavan.O365.Spa.Core.DataClassification.BaseDocumentClassifier" />
    /// <seealso cref="Ellavan.O365.Spa.Core.DataClassification.IAuditRecordClassifier" />
    public class AuditRecordClassifier : BaseDocumentClassifier, IAuditRecordClassifier
    {
        /// <summary>
        /// Read on every call, so turning classification on or off takes effect without building a
        /// new classifier.
        /// </summary>
        private readonly IProvider<bool> isClassifierEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditRecordClassifier"/> class.
        /// </summary>
        /// <param name="classifier">The data classifier.</param>
        /// <param name="isClassifierEnabled">Getter for the flag that shows whether the data classification is enabled or not.</param>
        /// <param name="configuration">The classification configuration.</param>
        /// <param name="lockPolicy">The locker.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public AuditRecordClassifier(IDocumentClassifier<ISpDocumentQuery> classifier, IProvider<bool> isClassifierEnabled, IClassifierConfiguration configuration, ILockPolicy lockPolicy, CancellationToken cancellationToken)
            : base(classifier, configuration, lockPolicy, cancellationToken, global::Common.Logging.LogManager.GetCurrentClassLogger())
        {
            this.isClassifierEnabled = isClassifierEnabled;
        }

        /// <summary>
        /// Gets the classified records.
        /// </summary>
        /// <param name="records">The audit records for classification.</param>
        /// <param name="healthDataProvider">The Health Log data provider.</param>
        /// <returns>The classified audit records.</returns>
        public IEnumerable<AuditRecord> GetClassifiedRecordsIfEnabled(IEnumerable<AuditRecord> records, IHealthDataProvider healthDataProvider)
        {
            // A null input yields an empty list rather than null.
            if (records == null) return new List<AuditRecord>();

            // A missing classifier is handled like disabled classification, and the records pass
            // through unchanged.
            if (!isClassifierEnabled.Get() || classifier == null)
            {
                logger.Info("Data classification is disabled.");
                return records;
            }

            // Every record becomes a key, and a record that appears twice makes Dictionary.Add
            // throw. This call sits outside the try block, so that exception reaches the caller.
            var dataClassificationRecords = ToDataClassificationRecords(records);

            if (!dataClassificationRecords.Any())
            {
                return dataClassificationRecords.Keys;
            }

            logger.Info($"Data classification started for {dataClassificationRecords.Count} records.");

            try
            {
                // ClassifyDocumentsImpl is a lazy iterator, so ToList is what runs the
                // classification and the per-record loop inside this try. Returning the iterator
                // itself would let its exceptions escape these handlers.
                return ClassifyDocumentsImpl(dataClassificationRecords, healthDataProvider).ToList();
            }
            catch (OperationCanceledException)
            {
                logger.Error("Data classification has been canceled.");
                // Records already yielded before cancellation keep any taxonomies assigned to
                // them, because the assignment changes the record objects themselves.
                return dataClassificationRecords.Keys;
            }
            catch (Exception e)
            {
                logger.Error($"Data classification has been dropped due to an error: {e}");
                healthDataProvider.LogEvent(EventsHelper.ReceiveSensitiveDataItemError(e.Message));
                return dataClassificationRecords.Keys;
            }
            finally
            {
                logger.Info($"Data classification finished for {dataClassificationRecords.Count} records.");
            }
        }

        private IEnumerable<AuditRecord> ClassifyDocumentsImpl(Dictionary<AuditRecord, SpDocument> recordToSpDocument, IHealthDataProvider healthDataProvider)
        {
            var healthLogWriter = new ClassificationHealthLogWriter(healthDataProvider);

            // Records without a document carry null values and are left out of the request. The
            // single flag returned is true if at least one group of up to 500 documents succeeded.
            var isDataClassified = ClassifyDocuments(recordToSpDocument.Values.Where(item => item != null).ToList(), healthLogWriter);
            foreach (var recordAndSpDocument in recordToSpDocument)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var spDocument = recordAndSpDocument.Value;
                // Taxonomies are set only for documents that came back with a non-empty taxonomy
                // list, and only when the batch as a whole reported success.
                if (spDocument?.TaxonomyList != null && spDocument.TaxonomyList.Any() && isDataClassified)
                {
                    // Each taxonomy is stored as a pair of its bit id and its name, and the Select
                    // is not materialized here.
                    recordAndSpDocument.Key.Taxonomies = recordAndSpDocument.Value.TaxonomyList.Select(x => new Tuple<int, string>(x.BitId, x.Name));
                }

                yield return recordAndSpDocument.Key;
            }
        }

        private Dictionary<AuditRecord, SpDocument> ToDataClassificationRecords(IEnumerable<AuditRecord> records)
        {
            var dataClassificationRecords = new Dictionary<AuditRecord, SpDocument>();

            foreach (var record in records)
            {
                // Only SharePoint records whose ItemType equals the localized resource string
                // qualify. The document is built from the record's creation time, object id and
                // list item unique id.
                if (record is SharePointBaseAuditRecord itemAddedAuditRecord && itemAddedAuditRecord.ItemType == LocalizedStrings.ResourceText13())
                {
                    dataClassificationRecords.Add(record, new SpDocument(itemAddedAuditRecord.GetCreationTime(), itemAddedAuditRecord.ObjectId, itemAddedAuditRecord.ListItemUniqueId));
                    continue;
                }

                dataClassificationRecords.Add(record, null);
            }

            return dataClassificationRecords;
        }
    }
}
