/*
 * Carries a set of classification objects together with index-rebuild and paging details returned
 * to callers of this API.
 */
using System.Collections.Generic;
using Ellavan.DataClassification;

namespace Ellavan.DDC.API
{
    public class DataObjectsResponse
    {
        public HashSet<DataClassificationObject> DataObjects { get; set; }
        public string LastDatabaseIndexRebuild { get; set; }
        public bool DatabaseRebuiltSinceLastRequest { get; set; }
        public long PagingReference { get; set; }
    }
}
