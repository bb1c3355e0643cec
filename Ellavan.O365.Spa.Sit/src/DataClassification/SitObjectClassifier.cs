/*
 * Classifies SharePoint Online objects and copies the resulting taxonomy names into each object's
 * Taxonomies. Only ListItemFile objects get a document to classify; other objects are carried
 * along with a null entry and come back unchanged. If classification is disabled or no classifier
 * exists, the input is returned as is. Cancellation or an exception during classification is
 * logged, and the objects are returned without further changes. General exceptions are also
 * written to the container status through the health log writer.
 */
using Common.Logging;
using Ellavan.Common.DcLib;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.Core.DataClassification.HealthLog;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Status;
using Ellavan.Spa.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.DataClassification;

internal class SitObjectClassifier : BaseDocumentClassifier, ISitObjectClassifier
{
    private readonly Func<bool> _isClassificationEnabled;
    private readonly ISpoContainerStatus _spoContainerStatus;

    public SitObjectClassifier(
        IDocumentClassifier<ISpDocumentQuery>? classifier,
        Func<bool> isClassificationEnabled,
        IClassifierConfiguration classifierConfiguration,
        Ellavan.Common.Sit.LockPolicy.ILockPolicy lockPolicy,
        ISpoContainerStatus spoContainerStatus,
        CancellationToken ct)
        : base(
            classifier,
            classifierConfiguration,
            lockPolicy,
            ct,
            LogManager.GetCurrentClassLogger())
    {
        _isClassificationEnabled = isClassificationEnabled;
        _spoContainerStatus = spoContainerStatus;
    }

    public IEnumerable<ISpoObject> GetClassifiedObjectsIfEnabled(IEnumerable<ISpoObject> objects)
    {
        if (!_isClassificationEnabled()
            || classifier == null)
        {
            logger.Info(o.kl(584471831));
            // The original enumerable is returned without being materialised.
            return objects;
        }

        // This runs outside the try, so an object that appears twice in the input makes
        // Dictionary.Add throw straight to the caller.
        Dictionary<ISpoObject, SpDocument?> spoObjectsToClassify = PrepareSpoObjectsToClassify(objects);

        if (!spoObjectsToClassify.Any())
        {
            // Only reached for empty input, which yields an empty collection.
            return spoObjectsToClassify.Keys;
        }
        logger.Info($"Start classification of {spoObjectsToClassify.Count} objects");
        logger.Info($"Start classification of {spoObjectsToClassify.Count} objects");
        var scHealthLogWriter = new SitClassificationHealthLogWriter(_spoContainerStatus);
        try
        {
            // The result is materialised here, so exceptions and cancellation during
            // classification reach these handlers.
            return ClassifyAndSetTaxonomies(spoObjectsToClassify, scHealthLogWriter).ToList();
        }
        catch (OperationCanceledException)
        {
            logger.Error(o.kl(584472055));
            // Taxonomies are assigned in place while the list is built, so objects already
            // processed before cancellation keep their new values.
            return spoObjectsToClassify.Keys;
        }
        catch (Exception e)
        {
            logger.Error($"Classification of site collection failed: {e}");
            scHealthLogWriter.AppendError(e);
            return spoObjectsToClassify.Keys;
        }
        finally
        {
            logger.Info($"Classification of {spoObjectsToClassify.Count} objects finished");
        }
    }

    private IEnumerable<ISpoObject> ClassifyAndSetTaxonomies(Dictionary<ISpoObject, SpDocument?> spDocumentsToClassify, IClassificationHealthLogWriter healthLogWriter)
    {
        // Only non-null documents, i.e. files, are classified. A false result blocks every
        // taxonomy assignment below.
        var classified = ClassifyDocuments(spDocumentsToClassify.Values.Where(d => d != null).ToList(), healthLogWriter);
        foreach (var spo in spDocumentsToClassify)
        {
            // Cancellation is checked once per object, so it can stop the loop partway through the
            // dictionary.
            cancellationToken.ThrowIfCancellationRequested();
            // An object passes through unchanged if it is not a file, has no taxonomies, or
            // classification reported failure.
            if (spo.Value?.TaxonomyList == null || !spo.Value.TaxonomyList.Any() || !classified)
            {
                yield return spo.Key;
            }
            else
            {
                // Taxonomy names are joined with a fixed separator in list order. For example, two
                // taxonomies A and B become A, the separator, then B.
                spo.Key.Taxonomies = string.Join(o.kl(584467004), spo.Value.TaxonomyList.Select(t => t.Name));
                yield return spo.Key;
            }
        }
    }

    private Dictionary<ISpoObject, SpDocument?> PrepareSpoObjectsToClassify(IEnumerable<ISpoObject> objects)
    {
        var spDocumentsToClassify = new Dictionary<ISpoObject, SpDocument?>();
        foreach (var spo in objects)
        {
            if (spo.Type == SpoObjectType.ListItemFile)
            {
                // Each file document is stamped with the current UTC time, the object's URL and
                // its SharePoint Online id.
                spDocumentsToClassify.Add(spo, new SpDocument(DateTime.UtcNow, spo.Url, spo.SharePointOnlineId));
            }
            else
            {
                spDocumentsToClassify.Add(spo, default);
            }
        }

        return spDocumentsToClassify;
    }
}
