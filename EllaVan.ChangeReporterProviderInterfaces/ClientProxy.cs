// Part of EllaVan.ChangeReporterProviderInterfaces, missing from the tree and written from the
// providers that call it (090): the console's side of one provider on one managed object, and the
// notice the console sends a provider when the managed object changes.
using System;

namespace EllaVan.ChangeReporterProviderInterfaces
{
    public interface IChangeReporterProviderClientProxy
    {
        /// <summary>The managed object's name, encoded as the console passes it ("__guid__" for "{guid}").</summary>
        string ManagedObjectName { get; }
        string ProviderName { get; }
        string ProviderDisplayName { get; }
        /// <summary>The provider's own configuration (XML) for this managed object.</summary>
        string ProviderConfiguration { get; set; }
        /// <summary>The console's configurator (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator).</summary>
        object ChangeReporterConfigurator { get; }
        /// <summary>Writes the provider configuration back to the console's store.</summary>
        void Update();
        /// <summary>Passes a change of the provider's task settings on to the console.</summary>
        void UpdateProvider(object sender, EventArgs e);
    }

    public interface IManagedObject
    {
        string DisplayName { get; }
        /// <summary>The configuration the providers of the managed object share: its computers (089).</summary>
        string SharedProviderConfiguration { get; }
    }

    public interface IChangeReporterProviderClientProxy2 : IChangeReporterProviderClientProxy
    {
        IManagedObject ManagedObject { get; }
    }

    public enum UpdateActionReference
    {
        None,
        SiteDeleted,
        /// <summary>The provider's managed objects were deleted (093).</summary>
        OnDeletedManagedObjects,
        /// <summary>The managed-object type was switched off or on in the console (089).</summary>
        DisableEntityType,
        EnableEntityType,
        /// <summary>The console switched the scheduled tasks of many managed objects off or on at once (155, MassUpdates).</summary>
        DisableScheduleTask,
        EnableTaskScheduler,
        /// <summary>027: the provider was switched on or off on its page; its task settings changed.</summary>
        enable,
        disable,
        UpdateProvider
    }

    public partial class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(UpdateActionReference updateActionReference)
        {
            UpdateActionReference = updateActionReference;
        }

        public UpdateActionReference UpdateActionReference { get; set; }
    }
}
