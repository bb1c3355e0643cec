/*
 * Defines a disposable owner of node storages that builds one from a node sequence, lists existing
 * ones and removes a given one.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;



namespace Ellavan.O365.Teams.Common.Storages
{
    public interface INodeStorageManager : IDisposable
    {
        INodeStorage BuildStorage(IEnumerable<IACNode> nodes);

        IReadOnlyCollection<INodeStorage> GetStorages();

        void RemoveStorage(INodeStorage storage);
    }
}
