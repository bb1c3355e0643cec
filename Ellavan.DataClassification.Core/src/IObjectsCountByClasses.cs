/*
 * Disposable contract that takes objects one at a time and exposes GroupObjectsCountByClasses
 * values keyed by int.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    public interface IObjectsCountByClasses : IDisposable
    {
        void Update(DataClassificationObject dcObject);

        Dictionary<int, GroupObjectsCountByClasses> DataClassificationGroups { get; }
    }
}
