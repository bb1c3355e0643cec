using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Gathers the set of category ids seen in the objects passed to Update.
    /// </summary>
    public interface IDataClassificationCategoriesCache : IDisposable
    {
        /// <summary>
        /// Update Cached Categories.
        /// </summary>
        /// <param name="dcObject">Updated Object.</param>
        void Update(DataClassificationObject dcObject);

        HashSet<int> Categories { get; }
    }
}
