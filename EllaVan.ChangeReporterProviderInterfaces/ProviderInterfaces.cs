// Part of EllaVan.ChangeReporterProviderInterfaces, missing from the tree and written from the
// providers that implement it (090): what the console asks of a change-reporter provider. The console
// loads a provider's class, reads IChangeReporterProviderInterfaces from it and works through the
// interfaces below.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EllaVanLib.ImageTools;
using EllaVanLib.WizardFramework;
using sessioninterfaces;

namespace EllaVan.ChangeReporterProviderInterfaces
{
    /// <summary>The entry a console reads from a provider's class.</summary>
    public interface IChangeReporterProviderInterfaces
    {
        IChangeReporterProvider Provider { get; }
        IChangeReporterProviderType ProviderType { get; }
    }

    /// <summary>What the provider is, and the kinds of managed object it audits.</summary>
    public interface IChangeReporterProviderType
    {
        string ProviderName { get; }
        string ProviderDisplayName { get; }
        string ProviderDescription { get; }
        Icon ProviderIcon { get; }
        Guid ManagedObjectTypeGUID { get; }
        string ManagedObjectTypeName { get; }
        Icon ManagedObjectTypeIcon { get; }
        string ManagedObjectTypeProviderDescription { get; }
        List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors { get; }
    }

    /// <summary>The work a provider does for one managed object (its client proxy).</summary>
    public interface IChangeReporterProvider
    {
        /// <summary>The control type and view type of the provider's console page.</summary>
        Type FormType { get; }
        Type ViewType { get; }
        List<WizardPage> WizardPages(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy);
        void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e);
        string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy);
        string[] ProviderTaskDescription { get; }
        string ProviderTaskPanelCaption { get; }
        UserControl SessionControl { get; }
        UserControl QuickReportControl { get; }
        void Release(IChangeReporterProviderClientProxy clientProxy);
        IChangeReporterSessionProvider InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy);
        void DeleteSession(IChangeReporterProviderClientProxy clientProxy, IChangeReporterSession session);
        IChangeReporterSessionReportRunner InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy);
        EllaVanLib.TaskScheduler.Task ScheduleTask(IChangeReporterProviderClientProxy clientProxy);
    }

    public interface IChangeReporterIconPresenter
    {
        Icon GetIcon(IconSize iconSize);
    }

    public interface IChangeReporterProviderRunable
    {
        /// <summary>Called before the provider's engine is started for a managed object.</summary>
        void PrepareToRun(IChangeReporterProviderClientProxy clientProxy);
    }

    public interface IChangeReporterSubscriptionProvider
    {
        string GetSubscriptionDataPath(IChangeReporterProviderClientProxy clientProxy);
    }

    public interface IChangeReporterWebPresenter
    {
        /// <summary>The product's code on the maker's web pages.</summary>
        string WebCode { get; }
    }

    public interface IProductVersion
    {
        int MajorVersion { get; }
        int MinorVersion { get; }
        int EMCMajorVersion { get; }
        int EMCMinorVersion { get; }
    }

    /// <summary>A kind of managed object a provider audits, as the console lists it (by Order).</summary>
    public class IManagedObjectTypeDescriptor
    {
        public IManagedObjectTypeDescriptor(Guid managedObjectTypeGuid, string name, Icon icon, string providerDescription, int order)
        {
            ManagedObjectTypeGUID = managedObjectTypeGuid;
            Name = name;
            Icon = icon;
            ProviderDescription = providerDescription;
            Order = order;
        }

        public Guid ManagedObjectTypeGUID { get; }
        public string Name { get; }
        public Icon Icon { get; }
        public string ProviderDescription { get; }
        public int Order { get; }
    }
}
