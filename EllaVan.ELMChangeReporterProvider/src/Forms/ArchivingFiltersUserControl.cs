/*
 * Shows the filters of the first archiving rule in a scope node's rule collection as two editable
 * lists, one for including and one for excluding filters, inside a form view. Initialize takes the
 * RuleCollection from the node's Tag, picks or creates that rule, makes sure it carries a syslog
 * including filter, then binds both lists to the rule's filter collections. Every change either
 * list reports is passed to the collection's Save for that same rule, so Initialize must set rule
 * and rules before any edit arrives.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.ManagementConsole;
using ELMLib;
using ELMLib.Forms;
using EllaVan.ChangeReporterProviderInterfaces;
using SyslogLib;

namespace EllaVan.ELMChangeReporterProvider.Forms
{
    public class ArchivingFiltersUserControl : sessioninterfaces.EllavanUserControl, IFormViewControl
    {

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on explicit disposal (disposing true), not on
            // the finalizer path, and only when the container was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }


        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureboxView = new PictureBox();
            this.labelView = new Label();
            this.infoLabelView = new Label();
            this.line = new Label();
            this.FiltersListVie_ws = new FiltersListUserControl();
            this.FiltersListIncluding = new FiltersListUserControl();
            ((System.ComponentModel.ISupportInitialize)(this.pictureboxView)).BeginInit();
            this.SuspendLayout();
            //
            // pictureboxView
            //
            this.pictureboxView.Image = (Image)Properties.Resources.ELMSettings;
            this.pictureboxView.Location = new System.Drawing.Point(21, 65);
            this.pictureboxView.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.SeprovidersDescriptioni_IDc_;
            this.pictureboxView.Size = new System.Drawing.Size(48, 48);
            this.pictureboxView.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureboxView.TabIndex = 175;
            this.pictureboxView.TabStop = false;
            //
            // labelView
            //
            this.labelView.Font = new System.Drawing.Font(EllaVan.ELMChangeReporterProvider.Properties.strings.SegoeUI_, 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelView.ForeColor = System.Drawing.Color.Black;
            this.labelView.Location = new System.Drawing.Point(73, 105);
            this.labelView.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.Se_idc_141;
            this.labelView.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelView.Size = new System.Drawing.Size(725, 45);
            this.labelView.TabIndex = 173;
            this.labelView.Text = EllaVan.ELMChangeReporterProvider.Properties.strings.Filtershort_ULmaset_idc_140;
            //
            // infoLabelView
            //
            this.infoLabelView.AutoSize = true;
            this.infoLabelView.Font = new System.Drawing.Font(EllaVan.ELMChangeReporterProvider.Properties.strings.SegoeUI_, 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.infoLabelView.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.infoLabelView.Location = new System.Drawing.Point(76, 76);
            this.infoLabelView.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.L_idc_139;
            this.infoLabelView.Size = new System.Drawing.Size(163, 21);
            this.infoLabelView.TabIndex = 172;
            this.infoLabelView.Text = EllaVan.ELMChangeReporterProvider.Properties.strings.Fileters_Config_ELM_idc_138;
            //
            // line
            //
            this.line.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.line.Location = new System.Drawing.Point(148, 88);
            this.line.Margin = new System.Windows.Forms.Padding(3, 0, 18, 0);
            this.line.MaximumSize = new System.Drawing.Size(1024, 2);
            this.line.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.line_idc_137;
            this.line.Size = new System.Drawing.Size(650, 2);
            this.line.TabIndex = 174;
            this.line.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // FiltersListVie_ws
            //
            this.FiltersListVie_ws.IsFreeVerWindowShowed = false;
            this.FiltersListVie_ws.Location = new System.Drawing.Point(73, 485);
            this.FiltersListVie_ws.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.FiltersListVie_ws_idc_136;
            this.FiltersListVie_ws.ShowDetails = true;
            this.FiltersListVie_ws.ShowScopeControls = false;
            this.FiltersListVie_ws.Size = new System.Drawing.Size(587, 219);
            this.FiltersListVie_ws.TabIndex = 178; 
            //
            // FiltersListIncluding
            //
            this.FiltersListIncluding.IsFreeVerWindowShowed = false;
            this.FiltersListIncluding.Location = new System.Drawing.Point(73, 162);
            this.FiltersListIncluding.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.FiltersListIncluding_idc_135;
            this.FiltersListIncluding.ShowDetails = true;
            this.FiltersListIncluding.ShowScopeControls = false;
            this.FiltersListIncluding.Size = new System.Drawing.Size(587, 317);
            this.FiltersListIncluding.TabIndex = 177;
            //
            // ArchivingFiltersUserControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.FiltersListVie_ws);
            this.Controls.Add(this.FiltersListIncluding);
            this.Controls.Add(this.pictureboxView);
            this.Controls.Add(this.labelView);
            this.Controls.Add(this.infoLabelView);
            this.Controls.Add(this.line);
            this.Name = EllaVan.ELMChangeReporterProvider.Properties.strings.ArchivingFiltersUserControl_idc_134;
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.ShowLicense = true;
            this.Size = new System.Drawing.Size(822, 705);
            this.Controls.SetChildIndex(this.line, 0);
            this.Controls.SetChildIndex(this.infoLabelView, 0);
            this.Controls.SetChildIndex(this.labelView, 0);
            this.Controls.SetChildIndex(this.pictureboxView, 0);
            this.Controls.SetChildIndex(this.FiltersListIncluding, 0);
            this.Controls.SetChildIndex(this.FiltersListVie_ws, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureboxView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region IFormViewControl Members

        /// <summary>
        /// The view must be a EllavanFormView, or the event hookups throw. ScopeNode.Tag must hold
        /// a RuleCollection.
        /// </summary>
        void IFormViewControl.Initialize(FormView view)
        {
            // The same handler is wired to both the hide and the show scope-tree events; either
            // event only closes the including list's context menu.
            LicenseClickSender = view;
            (view as sessioninterfaces.EllavanFormView).HideScopeTreeClicked += ArchivingFiltersUserControl_HideScopeTree;
            (view as sessioninterfaces.EllavanFormView).ShowScopeTreeClicked += ArchivingFiltersUserControl_HideScopeTree;
            //Load Rule
            rules = (RuleCollection)view.ScopeNode.Tag;
            // Only the first rule of type Archiving is used; the break ends the scan there, so
            // later archiving rules are neither shown nor given a syslog filter.
            foreach (Rule r in rules)
            {
                if (r.Type == RuleType.Archiving)
                {
                    // The syslog rule name serves as both event log and filter name; HasSyslog
                    // matches on that name, so an existing syslog filter is kept and no duplicate
                    // is added.
                    Filter filter = new Filter();
                    filter.EventLog = SyslogLib.Helper.SyslogRuleName;
                    filter.Name = SyslogLib.Helper.SyslogRuleName;
                    filter.Description = EllaVan.ELMChangeReporterProvider.Properties.strings.Syslog_ServerT_ULmldasetfidc;
                    if (!HasSyslog(r, filter.Name))
                    {
                        // Places the syslog filter second when possible: [A, B, C] becomes [A,
                        // Syslog, B, C]; a single [A] is appended to give the same [A, Syslog],
                        // and an empty list gets it as its only entry, so Insert is never asked
                        // for index 1 on an empty list.
                        if (r.IncludingFilters.Count < 2)
                            r.IncludingFilters.Add(filter);
                        else
                            r.IncludingFilters.Insert(1, filter);
                    }
                    rule = r;
                    break;
                }
            }

            // No archiving rule was found, so a default one gets the same syslog treatment and is
            // added to rules before the lists bind to it.
            if (rule == null)
            {
                // This local shadows the field, which is why the assignment below uses this.rule.
                Rule rule = Rule.GetDefaultArchivingRule();
                Filter filter = new Filter();
                filter.EventLog = SyslogLib.Helper.SyslogRuleName;
                filter.Name = SyslogLib.Helper.SyslogRuleName;
                filter.Description = EllaVan.ELMChangeReporterProvider.Properties.strings.Syslog_ServerT_ULmldasetfidc;
                if (!HasSyslog(rule, filter.Name))
                {
                    if (rule.IncludingFilters.Count < 2)
                        rule.IncludingFilters.Add(filter);
                    else
                        rule.IncludingFilters.Insert(1, filter);
                }
                rules.Add(rule);

                this.rule = rule;
            }

            // Both lists report changes through FilterChanged, which saves the whole rule
            // whichever list changed.
            FiltersListIncluding.FiltersChangedEvent += new FiltersListUserControl.FiltersChanged(FilterChanged);
            FiltersListVie_ws.FiltersChangedEvent += new FiltersListUserControl.FiltersChanged(FilterChanged);
            // Scope controls, hidden by the designer, are switched on just before each list is
            // bound.
            FiltersListIncluding.ShowScopeControls = true;
            // The including list edits rule.IncludingFilters and FiltersListVie_ws edits
            // rule.ExcludingFilters, each with its own caption string.
            FiltersListIncluding.Initialaze(this.rule.IncludingFilters, EllaVan.ELMChangeReporterProvider.Properties.strings.Include_event_rules_tagif_melse_ULe, false);

            FiltersListVie_ws.ShowScopeControls = true;
            FiltersListVie_ws.Initialaze(this.rule.ExcludingFilters, EllaVan.ELMChangeReporterProvider.Properties.strings.Exclude_event_rules_tagif_ULme, false);    
            
        }

        void ArchivingFiltersUserControl_HideScopeTree()
        {
            FiltersListIncluding.ContextMenuHide();
        }

        /// <summary>
        /// Case-sensitive ordinal match on the filter name, checked against the including filters
        /// only.
        /// </summary>
        bool HasSyslog(Rule rule, string name)
        {
            foreach (Filter f in rule.IncludingFilters)
                if (f.Name == name)
                    return true;
            return false;
        }
        #endregion

        /// <summary>
        /// Handles FiltersChangedEvent from both lists; depends on Initialize having set rules and
        /// rule.
        /// </summary>
        void FilterChanged()
        {
            rules.Save(rule);
        }

        #region Instance Fields
        private IContainer components;

        private PictureBox pictureboxView;
        private Label labelView;
        private Label infoLabelView;
        private Label line;
        private FiltersListUserControl FiltersListIncluding;
        private FiltersListUserControl FiltersListVie_ws;
        private Rule rule;
        private RuleCollection rules;
        #endregion
    }
}
