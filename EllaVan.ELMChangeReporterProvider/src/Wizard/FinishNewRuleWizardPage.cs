/*
 * Final page of the new-rule wizard: when it is shown, it fills a read-only text box with a
 * summary of the rule built on earlier pages and moves focus to Finish.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ELMLib;
using EllaVanLib.WizardFramework;

namespace EllaVan.ELMChangeReporterProvider.Wizard
{
	public partial class FinishNewRuleWizardPage : WizardPage
	{
		private readonly Rule m_rule;

		public FinishNewRuleWizardPage(WizardSheet wizard, Rule rule) : base(wizard)
		{
			m_rule = rule;
			InitializeComponent();
			Headline = _strings.AllSettingsOfYourNewRule;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		public override void OnActivated()
		{
			// A null or empty description is shown as a fixed "no description" text.
			finishMessageTextBox.Text = string.Format(_strings.FinisNewRuleMessageFormat,
				string.Format(_strings.YourRuleNameFormat, _strings.Formatter, m_rule.Name),
				string.Format(_strings.YourRuleNameFormat, _strings.Formatter,
				(string.IsNullOrEmpty(m_rule.Description) ? _strings.RuleWithoutDescription : m_rule.Description)),
				GetFilterNamesDisplayString(),
				GetAdminEmailsDisplayString());

			Wizard.FocusButton(NavButtonType.Finish);
		}

		/// <summary>
		/// A newline goes only between entries, so two filters give two lines with nothing
		/// trailing. A rule with no including filters gives an empty string.
		/// </summary>
		private string GetFilterNamesDisplayString()
		{
			var returnValue = string.Empty;

			var allFiltersAdded = true;
			foreach (var filter in m_rule.IncludingFilters)
			{
				if (!allFiltersAdded)
				{
					returnValue += Environment.NewLine;
				}
				else
				{
					allFiltersAdded = false;
				}

				returnValue += string.Format(_strings.OnlyFiltersContainingFormat,
											 _strings.Formatter, filter.Name);
			}

			return returnValue;
		}

		private string GetAdminEmailsDisplayString()
		{
			var returnValue = string.Empty;

			// Each e-mail entry is appended with no separator added here.
			if (m_rule.UseDefaultAdmin)
			{
				returnValue += string.Format(_strings.AdminEmailFormat,
					_strings.Formatter, ToolStrings.DefaultAdministrator);
			}
			else
			{
				foreach (var adminEmail in m_rule.AdminEmails)
				{
					returnValue += string.Format(_strings.AdminEmailFormat, _strings.Formatter, adminEmail);
				}
			}

			// This also covers UseDefaultAdmin being false while the rule has no admin e-mails.
			if (String.IsNullOrEmpty(returnValue))
				returnValue = _strings.NoAdminEmail;

			return returnValue;
		}
	}
}
