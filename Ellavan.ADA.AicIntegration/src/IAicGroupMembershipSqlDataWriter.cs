/*
 * Disposable SQL writer with Open and Close that inserts membership data, lists hosts and deletes
 * a host.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.AicIntegration
{
    internal interface IAicGroupMembershipSqlDataWriter : IDisposable
    {
        void Open();

        void Insert(AicGroupMembershipData data);

        IEnumerable<AicHostData> GetHosts();

        void DeleteHost(string host);

        void Close();
    }
}
