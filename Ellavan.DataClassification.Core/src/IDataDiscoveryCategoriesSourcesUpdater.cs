/*
 * Internal contract to insert a sequence of objects, delete, and read back a set of objects.
 */
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    internal interface IDataDiscoveryCategoriesSourcesUpdater
    {
        void Insert(IEnumerable<DataClassificationObject> sourceNames);

        void Delete();

        HashSet<DataClassificationObject> Read();
    }
}
