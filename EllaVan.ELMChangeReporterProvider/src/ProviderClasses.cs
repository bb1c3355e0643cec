// The provider's classes that were not in the tree, written from their callers in the plainest working
// form: its console nodes' root (ELMProviderRootSnapInNode), a rule's page (RuleUserControl) and the
// rules' list view (RuleListView), the new-object wizard's pages (MailRecipientsWizardPage;
// ProviderWizardPage is its AgentsWizardPage), the actions of its nodes (Item), and its texts (strings,
// _strings, Localization, FrameworkStrings, ToolStrings) and SMS gateways (PhoneProviders), written
// plainly from their names and uses.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ELMLib;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ELMChangeReporterProvider.Forms;
using EllaVan.SnapInLib;
using EllaVanLib.WizardFramework;
using Microsoft.ManagementConsole;

namespace EllaVan.ELMChangeReporterProvider
{
    /// <summary>The new-object wizard's page of the provider's own settings: whether agents collect the logs.</summary>
    public class ProviderWizardPage : AgentsWizardPage
    {
        public ProviderWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy, ChangeReporterProvider changeReporterProvider)
            : base(wizard, clientProxy, changeReporterProvider)
        {
        }
    }

    /// <summary>The new-object wizard's page of the report recipients; every change is saved to the proxy.</summary>
    public class MailRecipientsWizardPage : WizardPage
    {
        private readonly IChangeReporterProviderClientProxy clientProxy;
        private readonly ELMConfigurator configurator = new ELMConfigurator();
        private readonly MailRecipientsUserControl recipients = new MailRecipientsUserControl { Dock = DockStyle.Fill };

        public MailRecipientsWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy, ChangeReporterProvider changeReporterProvider) : base(wizard)
        {
            this.clientProxy = clientProxy;
            Headline = _strings.MailRecipientsWizardPageHeadline;
            Controls.Add(recipients);
            configurator.Load(clientProxy.ProviderConfiguration);
            recipients.InitializeMailRecipientsProvider(configurator.Configuration, ResourcesStrings.MailRecepientsHintVisible4Provider);
            recipients.MailRecipientsChangedEvent += delegate { this.clientProxy.ProviderConfiguration = configurator.Save(); };
        }
    }

    /// <summary>A rule's page: its filters and recipients; each change saves the rule's collection.</summary>
    public class RuleUserControl : UserControl, IFormViewControl
    {
        private readonly EditFiltersUserControl filters = new EditFiltersUserControl { Dock = DockStyle.Fill };

        public RuleUserControl()
        {
            Controls.Add(filters);
        }

        void IFormViewControl.Initialize(FormView view)
        {
            Rule rule = (Rule)view.ScopeNode.Tag;
            filters.InitializeEditFiltersUserControl(rule);
            filters.FiltersChangedEvent += delegate
            {
                if (rule.RuleCollection != null)
                    rule.RuleCollection.Save(rule);
            };
        }
    }

    internal static class strings
    {
        public static string ELMRuleTitle { get { return "Alert rules"; } }
    }

    internal static class _strings
    {
        public static string MailRecipientsWizardPageHeadline { get { return "Specify the recipients of the reports"; } }
        public static string ListView { get { return "Rules"; } }
        public static string CreateRule { get { return "Create rule..."; } }
        public static string EnableAllRules { get { return "Enable all rules"; } }
        public static string DisableAllRules { get { return "Disable all rules"; } }
        public static string EnableRule { get { return "Enable rule"; } }
        public static string DisableRule { get { return "Disable rule"; } }
        public static string EditRuleFormViewDisplayName { get { return "Rule"; } }
        public static string RuleFiltersWizardPageHeadline { get { return "Specify the filters of the rule"; } }
        public static string AllSettingsOfYourNewRule { get { return "All the settings of your new rule"; } }
        /// <summary>Takes the rule's name line, its description line, its filters and its recipients.</summary>
        public static string FinisNewRuleMessageFormat { get { return "{0}{1}{2}{3}"; } }
        /// <summary>Takes Formatter and the value.</summary>
        public static string YourRuleNameFormat { get { return "{0}{1}\r\n"; } }
        public static string Formatter { get { return "    "; } }
        public static string RuleWithoutDescription { get { return "(no description)"; } }
        /// <summary>Takes Formatter and the filter's name.</summary>
        public static string OnlyFiltersContainingFormat { get { return "{0}Filter: {1}\r\n"; } }
        /// <summary>Takes Formatter and the address.</summary>
        public static string AdminEmailFormat { get { return "{0}Alert to: {1}\r\n"; } }
        public static string NoAdminEmail { get { return "No alert recipients.\r\n"; } }
    }

    internal static class Localization
    {
        public static string AlreadyExist { get { return "Already exists"; } }
        public static string ELMAgentsModeNewProviderDialogPageHeadline { get { return "Choose how the event logs are collected"; } }
    }

    internal static class FrameworkStrings
    {
        public static string RuleNameWizardPage_WAS_RuleNameWizardPageHead { get { return "Name the rule"; } }
        public static string RuleNameWizardPage_NextButtonClick_RuleNameAlreadyExistsErrorText { get { return "A rule of that name exists."; } }
        public static string RuleNameWizardPage_NextButtonClick_RuleNameAlreadyExistsErrorCation { get { return "Rule name"; } }
    }

    internal static class ToolStrings
    {
        public static string DeleteTitle { get { return "Delete"; } }
        /// <summary>{ITEM} stands for the item's name.</summary>
        public static string AreYouSureDelete { get { return "Are you sure you want to delete {ITEM}?"; } }
        public static string DefaultAdministrator { get { return "the default administrator"; } }
    }

    /// <summary>The SMS gateways an alert can be mailed to, by carrier: the number's mail domain.</summary>
    internal static class PhoneProviders
    {
        public static readonly Dictionary<string, string> Providers = new Dictionary<string, string>
        {
            { "AT&T", "txt.att.net" },
            { "T-Mobile", "tmomail.net" },
            { "Verizon", "vtext.com" }
        };
    }
}

namespace EllaVan.ELMChangeReporterProvider.SnapInNodes
{
    /// <summary>The actions of the rule nodes (an action's Tag).</summary>
    internal enum Item
    {
        CreateRule,
        EnableAllRules,
        DisableAllRules,
        EnableAlert,
        DisableAlert
    }

    /// <summary>The provider's node of a managed object: its page (ELMUserControl), with the client proxy in its Tag.</summary>
    public class ELMProviderRootSnapInNode : BaseScopeNode
    {
        public ELMProviderRootSnapInNode(ScopeNode parentNode, ChangeReporterProvider changeReporterProvider, IChangeReporterProviderClientProxy2 clientProxy)
            : base(true)
        {
            DisplayName = changeReporterProvider.ProviderDisplayName;
            Tag = clientProxy;
            ViewDescriptions.Add(new FormViewDescription
            {
                DisplayName = changeReporterProvider.ProviderDisplayName,
                ViewType = typeof(ProviderFormView),
                ControlType = typeof(ELMUserControl)
            });
            ViewDescriptions.DefaultIndex = 0;
        }
    }

    /// <summary>The list of the rules: the rules root's children.</summary>
    public class RuleListView : MmcListView
    {
    }
}
