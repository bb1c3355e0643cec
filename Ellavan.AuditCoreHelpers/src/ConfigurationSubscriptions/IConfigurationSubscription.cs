/*
 * A disposable configuration subscription that raises a typed event whenever the configuration
 * changes.
 */
using System;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public interface IConfigurationSubscription<T> : IDisposable where T : EventArgs
    {
        event EventHandler<T> ConfigurationChanged;
        void Subscribe();
        void Unsubscribe();
    }
}
