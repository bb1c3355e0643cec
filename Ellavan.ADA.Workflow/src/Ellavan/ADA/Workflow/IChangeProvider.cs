/*
 * Declares a provider with one call to gather data and one returning gathered changes.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Workflow
{
    public interface IChangeProvider
    {
        void CollectData();
        IList<IChange> GetChanges();
    }
}
