/*
 * Turns one IChange with its ChangeMetadata into zero or more IACNode objects; it is disposable.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.AuditCore;

namespace Ellavan.ADA.Common.NodeHelpers
{
    public interface IChangeToNodeConverter : IDisposable
    {
        IEnumerable<IACNode> Convert(IChange change, ChangeMetadata metadata);
    }
}
