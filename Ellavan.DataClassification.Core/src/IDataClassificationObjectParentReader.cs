/*
 * Disposable contract that loads a folder hierarchy for one object, takes documents, and returns a
 * set of cached parent objects.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    public interface IDataClassificationObjectParentReader : IDisposable
    {
        void LoadSiteCollectionFolderHierarchy(DataClassificationObject siteCollectionGuid);

        void AddDocuments(IEnumerable<DataClassificationObject> dataClassificationObjects);

        HashSet<DataClassificationObject> PopAllCachedParents();
    }
}
