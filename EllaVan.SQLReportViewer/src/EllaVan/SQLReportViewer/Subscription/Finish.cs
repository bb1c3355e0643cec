/*
 * Final page of the subscription wizard. Each time the page is activated, it shows the wizard data
 * manager's state text in a read-only box. On finish, it applies the collected subscription data,
 * reports any failure in a message box and the trace log, and lets the wizard close either way.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EllaVanLib;
using EllaVanLib.Controls;
using EllaVanLib.WizardFramework;
using System.ComponentModel;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class Finish : WizardPage
    {
        public Finish(WizardSheet wizard, SubscriptionWizardData wizardData)
            : base(wizard)
        {
            m_wizardData = wizardData;
            this.Headline = LocalizedStrings.GetLocalizedText15();
            // The manager is created before InitializeComponent, and UpdateList needs both the
            // manager and the text box.
            m_wizard = new SubscriptionWizardDataManager(wizardData);
            InitializeComponent();
        }

        private SubscriptionWizardData m_wizardData;

        private IWizardDataManager m_wizard;

        private IContainer components;

        private TextBox textBoxLogFile;

        private Label labelLog;
        
        private void UpdateList()
        {
            this.textBoxLogFile.Text = m_wizard.State;
        }

        public override void OnActivated()
        {
            UpdateList();
        }

        public override bool OnFinish()
        {
            // Apply runs only when Finish is triggered while this page is showing.
            if (this.Wizard.ActivePage == this)
            {
               try
               {
                   m_wizard.Apply();
               }
               catch (Exception ex)
               {
                   string errormessage = string.Format(LocalizedResources.LocalizedString48(), ex.Message);
                   MessageBox.Show(this, errormessage, LocalizedResources.DialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                   System.Diagnostics.Trace.TraceError("FinishOnFinish Exception: " + ex.ToString());
               }
            }
            // Returns true even when Apply failed, so the wizard still closes after the error is
            // shown.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBoxLogFile = new TextBox();
            this.labelLog = new Label();
            this.SuspendLayout();
            // 
            // textBoxLogFile
            // 
            this.textBoxLogFile.Location = new Point(17, 31);
            this.textBoxLogFile.Multiline = true;
            this.textBoxLogFile.Name = StringDecoder.LookupString(-310033485);
            this.textBoxLogFile.ReadOnly = true;
            this.textBoxLogFile.ScrollBars = ScrollBars.Vertical;
            this.textBoxLogFile.Size = new Size(462, 249);
            this.textBoxLogFile.TabIndex = 0;
            // 
            // labelLog
            // 
            this.labelLog.AutoSize = true;
            this.labelLog.Location = new Point(14, 15);
            this.labelLog.Name = StringDecoder.LookupString(-310033501);
            this.labelLog.Size = new Size(42, 13);
            this.labelLog.TabIndex = 1;
            this.labelLog.Text = StringDecoder.LookupString(-310033516);
            // 
            // Finish
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.labelLog);
            this.Controls.Add(this.textBoxLogFile);
            this.Name = StringDecoder.LookupString(-310033533);
            this.Size = new Size(512, 297);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
