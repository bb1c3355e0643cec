/*
 * Describes one collector item by id, value and type, and hands out its account, app-account and
 * managed-object IACNodes together with the credentials kind that applies to it.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface ICollectorItemNode : IDisposable
    {
        string ItemId { get; }
        string ItemValue { get; }
        string ItemType { get; }

        CredentialsType GetCredentialsType();
        IACNode GetAccountInfoNode();
        IACNode GetAppAccountInfoNode();
        IACNode GetManagedObjectNode();
    }

    public enum CredentialsType
    {
        Account,
        Application,
        // The names 120 (Ellavan.O365.Spa.Core) reads.
        User = Account,
        App = Application,
        // The names 143 (Ellavan.Spa.Common.Sit) reads.
        UserCredentials = Account,
        ApplicationCredentials = Application
    }
}
