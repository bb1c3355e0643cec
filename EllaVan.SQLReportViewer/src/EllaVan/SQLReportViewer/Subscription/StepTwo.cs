/*
 * Wizard page for report parameters that shows fixed explanatory labels and an image panel on its
 * right edge; the pattern note label starts hidden.
 */
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SnapInLib;
using Microsoft.Reporting.WinForms;
using EllaVanLib.WizardFramework;
using EllaVanLib.Controls;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class StepTwo : WizardPage
    {
        private SubscriptionWizardData objWizardData;
        private Label lblHeadline;
        private Label lblNotePattern;
        private Label lblProvidersCfg;
        private Panel pnlHeadline;
        private System.ComponentModel.IContainer components = null;
        public StepTwo(EllaVanLib.WizardFramework.WizardSheet wizard, SubscriptionWizardData wizardData): base(wizard)
		{
			InitializeComponent();
			// Holds the wizard data shared across the pages.
			objWizardData = wizardData;
            Headline = "Define Report Parameters";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblHeadline = new System.Windows.Forms.Label();
            this.lblNotePattern = new System.Windows.Forms.Label();
            this.lblProvidersCfg = new System.Windows.Forms.Label();
            this.pnlHeadline = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // lblHeadline
            // 
            this.lblHeadline.Location = new System.Drawing.Point(20, 44);
            this.lblHeadline.Name = "lblHeadline";
            this.lblHeadline.Size = new System.Drawing.Size(354, 32);
            this.lblHeadline.TabIndex = 3;
            this.lblHeadline.Text = "Specify the reports secific parameters on the left panel.";
            // 
            // lblNotePattern
            // 
            this.lblNotePattern.Location = new System.Drawing.Point(11, 127);
            this.lblNotePattern.Name = "lblNotePattern";
            this.lblNotePattern.Size = new System.Drawing.Size(360, 52);
            this.lblNotePattern.TabIndex = 5;
            this.lblNotePattern.Text = "NOTE: You can use asterisk (*) as a pattern to match any combination of characters" +
                ".";
            this.lblNotePattern.Visible = false;
            // 
            // lblProvidersCfg
            // 
            this.lblProvidersCfg.Location = new System.Drawing.Point(20, 76);
            this.lblProvidersCfg.Name = "lblProvidersCfg";
            this.lblProvidersCfg.Size = new System.Drawing.Size(349, 42);
            this.lblProvidersCfg.TabIndex = 9;
            this.lblProvidersCfg.Text = "This report only shows data for the monitored objects and providers that you spec" +
                "ify.";
            // 
            // pnlHeadline
            // 
            this.pnlHeadline.BackColor = System.Drawing.Color.White;
            this.pnlHeadline.BackgroundImage = global::EllaVan.SQLReportViewer.Properties.Resources.PageImage;
            this.pnlHeadline.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pnlHeadline.Location = new System.Drawing.Point(441, 0);
            this.pnlHeadline.Name = "pnlHeadline";
            this.pnlHeadline.Size = new System.Drawing.Size(71, 321);
            this.pnlHeadline.TabIndex = 10;
            // 
            // StepTwo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlHeadline);
            this.Controls.Add(this.lblProvidersCfg);
            this.Controls.Add(this.lblNotePattern);
            this.Controls.Add(this.lblHeadline);
            this.Name = "StepTwo";
            this.Size = new System.Drawing.Size(512, 321);
            this.ResumeLayout(false);

        }


    }
}
