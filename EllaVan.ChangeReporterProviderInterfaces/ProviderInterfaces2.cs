// Part of EllaVan.ChangeReporterProviderInterfaces, missing from the tree and written from the
// providers that implement it (089 ELM): the second generation of the console's provider interfaces
// (snap-in nodes of their own, a managed-object type with its own page and wizard page), and the
// optional ones a provider may add (agents, retention, syslog platforms, licensed items).
using System;
using System.Collections.Generic;
using EllaVanLib.WizardFramework;

namespace EllaVan.ChangeReporterProviderInterfaces
{
    public interface IChangeReporterProviderInterfaces2
    {
        IChangeReporterProvider2 Provider { get; }
        IChangeReporterProviderType2 ProviderType { get; }
    }

    public interface IChangeReporterProvider2
    {
        void Update(IChangeReporterProviderClientProxy2 clientProxy, object sender, EventArgs args);
        /// <summary>The provider's snap-in nodes (a ScopeNodeCollection) under parentNode (a ScopeNode).</summary>
        object SnapInNodes(IChangeReporterProviderClientProxy2 clientProxy, object parentNode);
    }

    /// <summary>The provider's snap-in nodes with no parent, for export.</summary>
    public interface IChangeReporterProviderNodeExporter
    {
        object SnapInNodes(IChangeReporterProviderClientProxy2 clientProxy);
    }

    /// <summary>The page and wizard page of the managed-object type a provider brings.</summary>
    public interface IChangeReporterProviderType2
    {
        Type FormType { get; }
        Type ViewType { get; }
        WizardPage WizardPage(WizardSheet wizard, object managedObject);
    }

    public interface IChangeReporterSQLRetensionProvider<TSettings>
    {
        TSettings RetensionSettings(IChangeReporterProviderClientProxy clientProxy);
    }

    public interface IChangeReporterAgentsProvider
    {
        void UseAgents(IChangeReporterProviderClientProxy clientProxy, bool useAgents);
    }

    public interface IChangeReporterProvidedInfo
    {
        string ProviderRulesFolderPath { get; }
        string[] ProviderTaskStatusDescription { get; }
    }

    /// <summary>A provider that receives syslog messages: its syslog node and the service's options.</summary>
    public interface ICustomizableSyslogPlatforms
    {
        object GetSyslogNode(object configuration);
        void UpdateOptions();
    }

    /// <summary>Counts the items a provider audits, for its licence.</summary>
    public delegate int LicensedItemsCountHandler();

    public class LicensedItemsCounter
    {
        private readonly LicensedItemsCountHandler _count;

        public LicensedItemsCounter(LicensedItemsCountHandler count)
        {
            _count = count;
        }

        public int Count()
        {
            return _count();
        }
    }

    public interface ILicensedItemsCounter
    {
        LicensedItemsCounter ItemsCounter { get; }
    }
}
