/*
 * Each CollectAuditData call invokes the stored delegate afresh and returns its sequence as is, so
 * any laziness or repeated work comes from the delegate.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    /// <summary>
    /// Adapts a collecting delegate to <see cref="IAuditDataProvider{T}"/>.
    /// </summary>
    public class AuditDataProviderWrap<T> : IAuditDataProvider<T>
    {
        private readonly Func<IEnumerable<T>> collector;

        public AuditDataProviderWrap(Func<IEnumerable<T>> collector)
        {
            this.collector = collector;
        }

        public IEnumerable<T> CollectAuditData()
        {
            return collector();
        }
    }
}
