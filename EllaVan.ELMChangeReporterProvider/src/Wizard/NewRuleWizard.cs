/*
 * Builds the three wizard pages, in the order name, filters and summary. All of them edit the same
 * Rule instance, so each page sees changes made earlier. The existing rule names go only to the
 * name page.
 */
using System.Collections.Generic;
using ELMLib;
using EllaVanLib.WizardFramework;

namespace EllaVan.ELMChangeReporterProvider.Wizard
{
	public partial class NewRuleWizard : WizardSheet
	{
		private readonly List<string> m_existingNames;

		public NewRuleWizard(Rule rule,  List<string> existingNames)
		{
			m_existingNames = existingNames;
			InitializeComponent();
			BuildWizardPages(rule);
		}

		
		private void BuildWizardPages(Rule rule)
		{
			//Rule wizard
			AddPage(new RuleNameWizardPage(this, rule, m_existingNames));
			AddPage(new RuleFiltersWizardPage(this, rule));
			AddPage(new FinishNewRuleWizardPage(this, rule));
		}
	}
}
