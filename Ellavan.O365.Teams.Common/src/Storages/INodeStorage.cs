/*
 * Defines an enumerable set of nodes that also records its creation date.
 */
using Ellavan.AuditCore;
using System;
using System.Collections;
using System.Collections.Generic;


namespace Ellavan.O365.Teams.Common.Storages
{
    public interface INodeStorage : IEnumerable<IACNode>
    {
        DateTime CreationDate { get; }
    }
}
