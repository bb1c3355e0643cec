/*
 * Collects the distinct classification IDs seen across the DataClassificationObject instances
 * passed to Update; disposing empties the set so it can be refilled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.DataClassification.Core
{
    public class DataClassificationCategoriesCache : IDataClassificationCategoriesCache, IDisposable
    {
        private readonly HashSet<int> categories;

        public DataClassificationCategoriesCache()
        {
            this.categories = new HashSet<int>();
        }

        public void Update(DataClassificationObject dcObject)
        {
            // Example: a set {1, 2} updated with classifications [2, 3, 3] becomes {1, 2, 3}.
            foreach (int category in dcObject.Classifications.Where(x => !this.Categories.Contains(x)))
                this.Categories.Add(category);
        }

        public void Dispose()
        {
            this.Categories.Clear();
        }

        public HashSet<int> Categories => this.categories;
    }
}
