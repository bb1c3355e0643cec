/*
 * Links each classification item to a host object by case-insensitive page URL prefix. When a host
 * is found, the item is marked as a file, numbered, given the host's page id, passed through plan
 * data and indent level updates, and given an upload status based on the accessor's upload mode.
 * Items without a host are left unchanged and logged as errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.FileServersCore;

internal sealed class ClassificationUpdater
{
    #region Constructors

    public ClassificationUpdater(IDataDiscoveryTableNamesAccessor daccessor, DataClassificationMonitoringPlanDataUpdater dPlanDataUpdater, ILogWriter tracer)
    {
        this.daccessor = daccessor;
        this.dPlanDataUpdater = dPlanDataUpdater;
        this.tracer = tracer;
        this.fileObjectSplitter = new FileServersObjectPathSplitter();
    }

    #endregion


    #region Private Properties

    private IDataDiscoveryTableNamesAccessor daccessor { get; set; }

    private DataClassificationMonitoringPlanDataUpdater dPlanDataUpdater { get; set; }

    private readonly ILogWriter tracer;

    private FileServersObjectPathSplitter fileObjectSplitter { get; set; }

    #endregion


    #region Methods

    public void UpdateObjects(List<DataClassificationObject> items, IEnumerable<DataClassificationObject> hosts)
    {
        for (var index = 0; index < items.Count; index++)
        {
            var item = items[index];
            if (this.GetPageObject(hosts, item, out var pageObject))
            {
                item.Type = DataObjectType.File;
                item.RawType = FileServersDcObjectTypesQueryBuilder.SourceTypeId;
                // Index is the 1-based position in the whole list, so unmatched items leave gaps:
                // if the second item has no host, the third still gets 3.
                item.Index = index + 1;
                item.SourcePageId = pageObject.PageId;
                this.dPlanDataUpdater.Update(item);
                ObjectIndentLevel.Update(item);
                // An incremental upload marks items IncrementalUpdate; any other upload mode marks
                // them New.
                item.UploadStatus = this.daccessor.DataDiscoveryUpload == DataDiscoveryUploadMode.IncrementalUpdate ? DataDiscoveryObjectUploadStatus.IncrementalUpdate : DataDiscoveryObjectUploadStatus.New;
            }
            else
            {
                this.tracer.TraceError($"Item {item.PageUrl} can't be fixed. Host was not found");
            }
        }
    }

    private bool GetPageObject(IEnumerable<DataClassificationObject> hosts, DataClassificationObject item, out DataClassificationObject pageObject)
    {
        // First choice is hosts whose URL is a prefix of the item's URL; for example, item
        // "\\srv\share\a.txt" matches hosts "\\srv" and "\\srv\share".
        var hostsByPath = hosts.Where(x => item.PageUrl.StartsWith(x.PageUrl, StringComparison.OrdinalIgnoreCase));
        if (!hostsByPath.Any())
        {
            // Fallback when no host contains the item: take the shortest host URL that starts with
            // the item's URL, meaning the nearest host below it.
            pageObject = hosts.Where(x => x.PageUrl.StartsWith(item.PageUrl, StringComparison.OrdinalIgnoreCase)).OrderBy((DataClassificationObject x) => x.PageUrl.Length).FirstOrDefault();
            return pageObject is not null;
        }
        // The longest matching prefix wins, so in the example "\\srv\share" is chosen over
        // "\\srv".
        pageObject = hostsByPath.OrderByDescending((DataClassificationObject x) => x.PageUrl.Length).FirstOrDefault();
        return pageObject is not null;
    }

    #endregion
}
