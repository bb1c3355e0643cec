using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Two name mappings are equal when both names match (ordinal).
    /// </summary>
    internal class EqualityComparerRecordNameMapping : IEqualityComparer<RecordNameMapping>
    {
        public bool Equals(RecordNameMapping x, RecordNameMapping y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return string.Equals(x.DataClassificationName, y.DataClassificationName, StringComparison.Ordinal)
                   && string.Equals(x.EllavanAuditorName, y.EllavanAuditorName, StringComparison.Ordinal);
        }

        public int GetHashCode(RecordNameMapping x)
        {
            return (x.DataClassificationName?.GetHashCode() ?? 0) ^ (x.EllavanAuditorName?.GetHashCode() ?? 0);
        }
    }
}
