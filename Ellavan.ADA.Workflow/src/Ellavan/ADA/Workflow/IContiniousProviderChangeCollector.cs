/*
 * Extends the provider change collector with a call that ends collection and returns changes.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Workflow
{
    public interface IContiniousProviderChangeCollector : IProviderChangeCollector
    {
        IList<IChange> EndCollect();
    }
}
