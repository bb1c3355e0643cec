/*
 * Declares a disposable subscription that raises ConfigurationChanged with the modification
 * details while active, with explicit Subscribe and Unsubscribe calls to start and stop it.
 */
namespace Ellavan.DataClassification
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Design", "CA1063:DisposableFieldsShouldBeDisposed")]
    public interface IConfigurationSubscription : IDisposable
    {
        event EventHandler<SubscriptionEventArgs> ConfigurationChanged;
        void Subscribe();
        [SuppressMessage("Microsoft.Design", "CA1063:DisposeMethodsShouldRespect")]
        void Unsubscribe();
    }
}
