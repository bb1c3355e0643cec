/*
 * Helpers that merge or subtract classification IDs between two objects, reassigning the target's
 * Classifications list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.DataClassification.Core
{
    public static class UnionDataClassifications
    {
        /// <summary>
        /// True when dcObject has at least one ID not in classifications: {1,2,3} against {1,2}
        /// gives true, {1,2} against {1,2,3} gives false.
        /// </summary>
        public static bool HasNewClassifications(this DataClassificationObject dcObject, IEnumerable<int> classifications)
        {
            return dcObject.Classifications.Except(classifications).Any();
        }

        public static IEnumerable<int> Union(IEnumerable<int> classifications, DataClassificationObject dcObject)
        {
            return classifications.Union(dcObject.Classifications);
        }

        /// <summary>
        /// Set union keeps first-seen order and drops duplicates, so {1,2} merged with {2,3}
        /// becomes [1,2,3].
        /// </summary>
        public static void Union(this DataClassificationObject dcFolder, DataClassificationObject dcObject)
        {
            dcFolder.Classifications = Union(dcFolder.Classifications, dcObject).ToList();
        }

        public static IEnumerable<int> Except(IEnumerable<int> classifications, DataClassificationObject dcObject)
        {
            return classifications.Except(dcObject.Classifications);
        }

        public static void Except(DataClassificationObject dcFolder, DataClassificationObject dcObject)
        {
            dcFolder.Classifications = Except(dcFolder.Classifications, dcObject).ToList();
        }
    }
}
