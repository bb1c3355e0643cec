/*
 * Wizard page that builds a default archiving rule for the proxy's managed object and lets the
 * user edit its including and excluding filters in two lists. When no collection is held,
 * OnActivated creates a RuleCollection for the object's folder under the provider's rules path,
 * empties it, and adds the default rule with a syslog filter in second place. It then binds both
 * lists to that rule. Edits in either list go to the collection's Save for that rule. OnPrevious
 * drops the collection, so coming back to the page starts again from defaults; OnNext always
 * accepts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ELMLib;
using System.IO;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.WizardFramework;
using ELMLib.Forms;
using SyslogLib;

namespace EllaVan.ELMChangeReporterProvider.Forms
{
    public class ArchivingFiltersWizardPage : WizardPage
    {
        /// <summary>
        /// Must also implement IChangeReporterProviderClientProxy2, because OnActivated casts to it
        /// to reach the managed object.
        /// </summary>
        private readonly IChangeReporterProviderClientProxy proxy;

        /// <summary>
        /// Supplies ProviderRulesFolderPath, the root under which each managed object's rule folder
        /// is named.
        /// </summary>
        private readonly ChangeReporterProvider provider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArchivingFiltersWizardPage"/> class.
        /// </summary>
        /// <param name="wizard">The wizard.</param>
        public ArchivingFiltersWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy, ChangeReporterProvider provider)
            : base(wizard)
        {
            InitializeComponent();
            proxy = clientProxy;
            this.provider = provider;
            Headline = EllaVan.ELMChangeReporterProvider.Properties.strings.Select_ELM_Filte_ULsettidc;
            labelView.Text = EllaVan.ELMChangeReporterProvider.Properties.strings.Select_filters_ELM_catch_rec_ULm_setidc;
            // Both lists report edits to FilterChanged; until OnActivated runs, rules and rule are
            // still null.
            FiltersListIncluding.FiltersChangedEvent += new FiltersListUserControl.FiltersChanged(FilterChanged);
            FiltersListVie_ws.FiltersChangedEvent += new FiltersListUserControl.FiltersChanged(FilterChanged);
            // Details are hidden on this page even though the designer turns them on.
            FiltersListIncluding.ShowDetails = false;
            FiltersListVie_ws.ShowDetails = false;
        }

        /// <summary>
        /// Saves the whole current rule after an edit in either list; relies on OnActivated having
        /// created rules and rule.
        /// </summary>
        void FilterChanged()
        {
            rules.Save(rule);
        }


        #region WizardPage Members

        /// <summary>
        /// Called to perform processing when the Next button is pressed.
        /// </summary>
        /// <returns> true to move to the next page, false to remain on this page.</returns>
        public override bool OnNext()
        {
            // No validation is done; the page always lets the wizard move on.
            return true;
        }
        /// <summary>
        /// Called to perform processing when the Previous button is pressed.
        /// </summary>
        /// <returns> true to move to the previous page, false to remain on this page.</returns>
        public override bool OnPrevious()
        {
            // Clearing the collection makes the next OnActivated rebuild it from defaults, so
            // filters edited on this page are discarded; rule keeps pointing at the old rule until
            // then.
            rules = null;
            return true;
        }
        /// <summary>
        /// Called when the wizard page is activated.
        /// </summary>
        public override void OnActivated()
        {
            // The cast throws if the proxy does not implement IChangeReporterProviderClientProxy2
            // or if its ManagedObject is not a ManagedObject.
            ManagedObject mo = (ManagedObject)((IChangeReporterProviderClientProxy2)proxy).ManagedObject;
            // Builds the object's rule folder: a rules root "Rules" and an object named "Srv1"
            // give "Rules\Srv1". It is computed on every activation but used only when rules is
            // null.
            string path = Path.Combine(provider.ProviderRulesFolderPath, mo.Name);
            // Skipped while rules already exists, which keeps the current rule and the list
            // contents.
            if (rules == null)
            {
                rules = new RuleCollection(path);
                // Anything the collection holds for that path is discarded, so the page always
                // starts from a single default archiving rule.
                rules.Clear();
                Rule rule = Rule.GetDefaultArchivingRule();
                Filter filter = new Filter();
                filter.EventLog = SyslogLib.Helper.SyslogRuleName;
                filter.Name = SyslogLib.Helper.SyslogRuleName;
                filter.Description = EllaVan.ELMChangeReporterProvider.Properties.strings.Syslog_ServerT_ULmldasetfidc;
                filter.Enabled = true;
                // Unlike the form-view control, this inserts at index 1 with no count check and no
                // duplicate check, so it expects the default rule to have at least one including
                // filter and no syslog filter already.
                rule.IncludingFilters.Insert(1, filter);

                FiltersListIncluding.ShowScopeControls = true;
                // The lists may still hold filters from an earlier pass, so they are emptied
                // before being bound again.
                if (FiltersListIncluding.Filters != null)
                    FiltersListIncluding.Filters.Clear();
                FiltersListIncluding.Initialaze(rule.IncludingFilters, EllaVan.ELMChangeReporterProvider.Properties.strings.Include_event_rules_tagif_melse_ULe, false);

                FiltersListVie_ws.ShowScopeControls = true;
                if (FiltersListVie_ws.Filters != null)
                    FiltersListVie_ws.Filters.Clear();
                FiltersListVie_ws.Initialaze(rule.ExcludingFilters, EllaVan.ELMChangeReporterProvider.Properties.strings.Exclude_event_rules_tagif_ULme, false);

                // The rule joins the collection only after both lists are bound; the local rule
                // shadows the field, hence this.rule below.
                rules.Add(rule);

                this.rule = rule;
            }
        }
        #endregion
        #region Instance Fields
        private IContainer components = null;

        private FiltersListUserControl FiltersListIncluding;
        private Label labelView;
        private FiltersListUserControl FiltersListVie_ws;
        private Rule rule;
        private RuleCollection rules;
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.FiltersListIncluding = new ELMLib.Forms.FiltersListUserControl();
            this.labelView = new System.Windows.Forms.Label();
            this.FiltersListVie_ws = new ELMLib.Forms.FiltersListUserControl();
            this.SuspendLayout();
            // 
            // FiltersListIncluding
            // 
            this.FiltersListIncluding.IsFreeVerWindowShowed = false;
            this.FiltersListIncluding.Location = new System.Drawing.Point(0, 51);
            this.FiltersListIncluding.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.FiltersListIncluding_idc_135;
            this.FiltersListIncluding.ShowDetails = true;
            this.FiltersListIncluding.ShowScopeControls = false;
            this.FiltersListIncluding.Size = new System.Drawing.Size(495, 212);
            this.FiltersListIncluding.TabIndex = 180;
            // 
            // labelView
            // 
            this.labelView.Location = new System.Drawing.Point(6, 6);
            this.labelView.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.Se_idc_141;
            this.labelView.Size = new System.Drawing.Size(487, 42);
            this.labelView.TabIndex = 183;
            this.labelView.Text = EllaVan.ELMChangeReporterProvider.Properties.strings.Give_filter_ELM_cat_ULmset_1_idc;
            // 
            // FiltersListVie_ws
            // 
            this.FiltersListVie_ws.IsFreeVerWindowShowed = false;
            this.FiltersListVie_ws.Location = new System.Drawing.Point(0, 206);
            this.FiltersListVie_ws.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.FiltersListVie_ws_idc_136;
            this.FiltersListVie_ws.ShowDetails = true;
            this.FiltersListVie_ws.ShowScopeControls = false;
            this.FiltersListVie_ws.Size = new System.Drawing.Size(495, 217);
            this.FiltersListVie_ws.TabIndex = 181;
            // 
            // ArchivingFiltersWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelView);
            this.Controls.Add(this.FiltersListVie_ws);
            this.Controls.Add(this.FiltersListIncluding);
            this.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.ArchivingFiltersWizardPage_idc_142;
            this.Size = new System.Drawing.Size(511, 376);
            this.ResumeLayout(false);

        }

        #endregion


    }
}
