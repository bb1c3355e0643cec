/*
 * Declares a collector that returns the changes it gathers as a list.
 */
using Ellavan.ADA.AuditDataModel;
using System.Collections.Generic;

namespace Ellavan.ADA.Workflow
{
    public interface IProviderChangeCollector
    {
        IList<IChange> Collect();
    }
}
