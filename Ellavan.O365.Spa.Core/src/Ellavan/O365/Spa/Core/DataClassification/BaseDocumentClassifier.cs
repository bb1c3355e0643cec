/*
 * Sends SharePoint documents to a document classifier in packs of at most 500, retrying a pack
 * while the classifier reports that it is busy. ClassifyDocuments splits the list,
 * ClassifyDocumentsGroup applies the retry policy from the configuration, and
 * BeginSendRequestsAndReceiveClassifiedPack issues one asynchronous request under the lock policy
 * and waits for it up to a timeout. The cancellation token is checked before each pack.
 */
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.Core.DataClassification.HealthLog;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.Spa.Common;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public abstract class BaseDocumentClassifier
    {
        protected readonly global::Common.Logging.ILog logger;
        private readonly ILockPolicy lockPolicy;
        protected readonly IDocumentClassifier<ISpDocumentQuery> classifier;
        protected readonly CancellationToken cancellationToken;
        protected readonly IClassifierConfiguration configuration;
        private static readonly int MaxCountOfDataClassificationQueryInOnePack = 500;

        protected BaseDocumentClassifier(IDocumentClassifier<ISpDocumentQuery> classifier, IClassifierConfiguration configuration, ILockPolicy lockPolicy,
            CancellationToken cancellationToken, global::Common.Logging.ILog logger)
        {
            this.classifier = classifier;
            this.cancellationToken = cancellationToken;
            // Only the lock policy passes through Throw.IfNullElseReturn, and the other arguments
            // are stored as given.
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
            this.configuration = configuration;
            this.logger = logger;
        }

        protected bool ClassifyDocuments(List<SpDocument> documentsToClassify, IClassificationHealthLogWriter healthLogWriter)
        {
            // A list of 500 or fewer documents, an empty one included, goes out as a single group.
            if (documentsToClassify.Count <= MaxCountOfDataClassificationQueryInOnePack)
            {
                return ClassifyDocumentsGroup(documentsToClassify, healthLogWriter);
            }

            var minIndex = 0;
            var size = MaxCountOfDataClassificationQueryInOnePack;
            bool haveGroupsBeenClassified = false;
            // With 1200 documents the groups are 0–499 and 500–999, then size becomes 1200 − 1000
            // = 200 for 1000–1199. After that minIndex is 1200, size becomes 0 and the loop stops.
            // With exactly 1000 documents, size drops to 0 right after the second group.
            while (minIndex + size <= documentsToClassify.Count && size != 0)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var locDocumentsToClassify = documentsToClassify.GetRange(minIndex, size);
                if (ClassifyDocumentsGroup(locDocumentsToClassify, healthLogWriter) && !haveGroupsBeenClassified)
                {
                    haveGroupsBeenClassified = true;
                }
                minIndex = minIndex + size;

                size = minIndex + size > documentsToClassify.Count ? documentsToClassify.Count - minIndex : MaxCountOfDataClassificationQueryInOnePack;
            }

            // True when at least one group succeeded, even if other groups failed or stayed busy.
            return haveGroupsBeenClassified;
        }

        private bool ClassifyDocumentsGroup(List<SpDocument> documentsToClassify, IClassificationHealthLogWriter healthLogWriter)
        {
            // The number of attempts is the configured count, but at least one, because the
            // do-while always runs once. With a count of 3, three busy replies end the loop with i
            // = 3.
            var maxRetryCount = configuration.RetryConfiguration.Count;
            var i = 0;
            var inProgress = false;
            var hasErrors = false;

            do
            {
                try
                {
                    BeginSendRequestsAndReceiveClassifiedPack(documentsToClassify);
                }
                catch (BusyException)
                {
                    inProgress = true;

                    i++;

                    // The delay is DelaySeconds multiplied by DelayMultiplier and is the same for
                    // every attempt, including after the last busy reply.
                    System.Threading.Thread.Sleep((int)configuration.RetryConfiguration.DelaySeconds.TotalMilliseconds * configuration.RetryConfiguration.DelayMultiplier);

                    // In a do-while, continue jumps to the loop condition, so the condition still
                    // sees the busy flag set.
                    continue;
                }
                catch (Exception ex)
                {
                    healthLogWriter.AppendError(ex);
                    logger.Error($"Data classification has been ended for {documentsToClassify.Count} with error: {ex}");
                    hasErrors = true;

                    // Any other exception ends retries for this group at once, sends the error to
                    // the health log writer and makes the group count as failed.
                    break;
                }

                inProgress = false;
            } while (inProgress && maxRetryCount > i);

            logger.Info(inProgress || hasErrors ? "Unsuccessful data classification for records" : $"Successful data classification for {documentsToClassify.Count} number of records");

            if (inProgress)
            {
                logger.Warn($"Data classification job for {documentsToClassify.Count} number of records is still in progress, while Audit record collection will be aborted.");
            }

            return !inProgress && !hasErrors;
        }

        private void BeginSendRequestsAndReceiveClassifiedPack(List<SpDocument> documentsToClassify)
        {
            using (new AutoLock(lockPolicy))
            {
                var asyncResult = classifier.BeginClassify(documentsToClassify, null, null);
                try
                {
                    // On timeout the request is aborted, and EndClassify is still called to
                    // complete the asynchronous operation.
                    if (!asyncResult.AsyncWaitHandle.WaitOne(configuration.ReceiveClassifiedPackTimeout))
                    {
                        logger.Info("Data classification has been preliminarily finished due to timeout, while it is still not finished.");
                        classifier.Abort(asyncResult);
                    }

                    classifier.EndClassify(asyncResult);
                }
                finally
                {
                    // The wait handle is closed even when EndClassify throws.
                    asyncResult.AsyncWaitHandle.Close();
                }
            }
        }
    }
}
