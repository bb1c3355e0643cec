// Part of the product's EllaVan.ChangeReporterRealTime library, missing from the tree and written from
// its caller (027 ChangeReporterProvider.WizardPages): the wizard page that lists the managed object's
// alerting rules; the checked ones are enabled, and leaving the page saves them.
using System.Collections.Generic;
using System.Windows.Forms;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.WizardFramework;

namespace EllaVan.ChangeReporterRealTime.ProviderWizardPages
{
    public class RulesWizardPage<TFilter, TTemplate> : WizardPage where TFilter : new() where TTemplate : new()
    {
        private readonly IChangeReporterProviderClientProxy clientProxy;
        private readonly RulesNamesProcessor<TFilter, TTemplate> processor;
        private readonly CheckedListBox rulesList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly List<Rule<TFilter, TTemplate>> rules;

        public RulesWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy, RulesNamesProcessor<TFilter, TTemplate> processor)
            : base(wizard)
        {
            this.clientProxy = clientProxy;
            this.processor = processor;
            Headline = string.Format("{0}", RulesNamesProcessor<TFilter, TTemplate>.RealTime(clientProxy).MultipleAlertName);
            Controls.Add(rulesList);
            rules = processor.Load(clientProxy);
            foreach (Rule<TFilter, TTemplate> rule in rules)
                rulesList.Items.Add(rule.Name, rule.Enabled);
        }

        public override bool OnNext()
        {
            Save();
            return base.OnNext();
        }

        public override bool OnFinish()
        {
            Save();
            return base.OnFinish();
        }

        private void Save()
        {
            for (int i = 0; i < rules.Count; i++)
                rules[i].Enabled = rulesList.GetItemChecked(i);
            processor.Save(clientProxy, rules);
        }
    }
}
