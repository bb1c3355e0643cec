/*
 * Wizard page where the user edits the rule's filters. Next is enabled only while the rule has at
 * least one including filter.
 */
using System;
using ELMLib;
using ELMLib.Forms;
using EllaVanLib.WizardFramework;

namespace EllaVan.ELMChangeReporterProvider.Wizard
{
	public partial class RuleFiltersWizardPage : WizardPage
	{
		private readonly Rule m_rule;

		public RuleFiltersWizardPage(WizardSheet wizard, Rule rule) : base(wizard)
		{
			InitializeComponent();
			m_rule = rule;
			Headline = _strings.RuleFiltersWizardPageHeadline;
		}

		public override void OnActivated()
		{
			Wizard.EnableButton(NavButtonType.Next, !AllowNext());
		}

		/// <summary>
		/// Runs on Load, after the constructor has set m_rule. It binds the control to the rule and
		/// rechecks Next on every filter change.
		/// </summary>
		private void _editFiltersUserControl_Load(object sender, EventArgs e)
		{
			editFiltersUserControl1.InitializeEditFiltersUserControl(m_rule);
			editFiltersUserControl1.FiltersChangedEvent += editFiltersUserControl1_FiltersChangedEvent;
		}

		private void editFiltersUserControl1_FiltersChangedEvent()
		{
			Wizard.EnableButton(NavButtonType.Next, !AllowNext());
		}

		private bool AllowNext()
		{
			return m_rule.IncludingFilters.Count == 0;
		}
	}
}
